/*
 * Holds the outcome of a file load: a list of thumbnail images, a list of error file strings, and
 * two flags.
 */
using System;
using System.Drawing;
using System.Collections.Generic;

namespace DocumentCapture {

	// FileLoadCompletionParamクラス
	internal sealed class FileLoadCompletionParam {
		public List<Image> Thumbnails { get; set; }
		public List<string> ErrorFiles { get; set; }
		public Boolean IsEncryptedPdf { get; set; }
		public Boolean IsTemporary { get; set; }
	}

}
