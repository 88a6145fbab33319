/*
 * Describes a file load request with its file paths, target insert position and item indices to
 * replace.
 */
using System;

namespace DocumentCapture {

	// FileLoadParamクラス
	internal sealed class FileLoadParam {
		public FileLoadParam() {
			// A new request defaults to Add until the caller sets Operation.
			Operation = FileLoadOperation.Add;
		}

		public FileLoadOperation Operation { get; set; }
		public String[] Files { get; set; }
		public Boolean IsTemporary { get; set; }
		public int InsertPosition { get; set; }
		public System.Collections.Generic.List<int> ReplaceItems { get; set; }
	}

}
