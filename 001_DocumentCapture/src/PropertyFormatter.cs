/*
 * Maps the application's setting enums to display text, mostly localized strings from the resource
 * file. Each overload is an independent switch or branch with no shared state, and unrecognized
 * values fall back to a fixed label per overload instead of throwing. Only the target-folder
 * overload consults the environment, deriving a short folder name from a path.
 */
using System;
using System.IO;


namespace DocumentCapture
{
	internal static class PropertyFormatter
	{
		/// <summary>
		/// Unlisted values, such as numeric casts outside the enum, fall back to the enum's own
		/// ToString text.
		/// </summary>
		static public string GetString(ResolutionIndex value)
		{
			switch(value)
			{
				case ResolutionIndex.Low:
					return Properties.Resources.Resolution_Low;
				case ResolutionIndex.Mid:
					return Properties.Resources.Resolution_Mid;
				case ResolutionIndex.High:
					return Properties.Resources.Resolution_High;
				case ResolutionIndex.Custom:
					return Properties.Resources.Resolution_Custom;
				default:
					return value.ToString();
			}
		}

		/// <summary>
		/// For Other the label is the last path segment, e.g. "C:\Scans\Out" gives "Out"; a path
		/// ending in a separator has an empty Name, so the whole path is returned instead.
		/// </summary>
		static public string GetString(TargetFolderIndex ti, string customLocation)
		{
			if(ti == TargetFolderIndex.Other) 
			{
				// A null or malformed customLocation makes FileInfo throw an ArgumentException
				// (ArgumentNullException derives from it), which is swallowed so control falls to
				// the branches below, where Other ends up with the Pictures folder name.
				try
				{
					FileInfo fi = new FileInfo(customLocation);
					if(string.IsNullOrEmpty(fi.Name))
					{
						return customLocation;
					}
					else
					{
						return fi.Name;
					}
				} 
				catch(ArgumentException)
				{ //Nop
				}
			}
			// Both standard folders show only their last path segment, not the full path.
			if(ti == TargetFolderIndex.Document)
			{
				return  Path.GetFileName(Environment.GetFolderPath(Environment.SpecialFolder.Personal));
			}
			else
			{
				return Path.GetFileName(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures));
			}
		}

		/// <summary>
		/// Returns strings typed as object; any value not listed yields "PDF".
		/// </summary>
		static internal object GetString(SaveFormat saveFormat)
		{
			switch(saveFormat)
			{
				case SaveFormat.Bmp:
					return "BMP";
				case SaveFormat.Jpeg:
					return "JPEG";
				case SaveFormat.Tiff:
					return "TIFF";
				case SaveFormat.MultiTiff:
					return "Multi-TIFF";
				case SaveFormat.Png:
					return "PNG";
				default:
					return "PDF";
			}
		}

		static public string GetString(DocumentSource source,bool isDuplexADFAvailable)
		{
			switch (source)
			{
				case DocumentSource.ADF:
					// When duplex scanning is available, the plain ADF entry takes the simplex
					// label, distinguishing it from DuplexADF.
					if(isDuplexADFAvailable) 
					{ 
						return Properties.Resources.DocumentSource_SimplexADF;	
					} 
					else 
					{ 
						return Properties.Resources.DocumentSource_ADF; 
					}
				case DocumentSource.Auto:
					return Properties.Resources.DocumentSource_Auto;
				case DocumentSource.DuplexADF:
					return Properties.Resources.DocumentSource_DuplexADF;
				case DocumentSource.Stitching:
					return Properties.Resources.DocumentSource_ADF_Stiching;
				case DocumentSource.SingleCarrierSheet:
					return Properties.Resources.DocumentSource_ADF_Single_Carrier_Sheet;
				case DocumentSource.DoubleCarrierSheet:
					return Properties.Resources.DocumentSource_ADF_Double_Carrier_Sheet;
				// Any source not listed above is shown with the flatbed label.
				default:
					return Properties.Resources.DocumentSource_Flatbed;
			}
		}

		static public string GetString(ImageType imageType)
		{
			switch(imageType)
			{
				case ImageType.BW:
					return Properties.Resources.ImageType_BW;
				case ImageType.Color:
					return Properties.Resources.ImageType_Color;
				case ImageType.Gray:
					return Properties.Resources.ImageType_Gray;
				case ImageType.Auto:   
					return Properties.Resources.ImageType_Auto;
				// Unlisted image types display as color.
				default:
					return Properties.Resources.ImageType_Color;
			}
		}

		static public string GetString(ScanOrientation orientation)
		{
			switch(orientation)
			{
				case ScanOrientation.Degree0:
					return Properties.Resources.ScanOrientation_0;
				case ScanOrientation.Degree180:
					return Properties.Resources.ScanOrientation_180;
				case ScanOrientation.Right90:
					return Properties.Resources.ScanOrientation_Right90;
				case ScanOrientation.Left90:
					return Properties.Resources.ScanOrientation_Left90;
				case ScanOrientation.Auto:
					return Properties.Resources.ScanOrientation_Auto;
				// Unlisted orientations display as 0 degrees.
				default:
					return Properties.Resources.ScanOrientation_0;
			}
		}

		static public string GetString(PaperSize size)
		{
			switch(size)
			{
				case PaperSize.A3:
					return Properties.Resources.PaperSize_A3; 
				case  PaperSize.A4:
					return Properties.Resources.PaperSize_A4;
				case PaperSize.A5:
					return Properties.Resources.PaperSize_A5;
				case PaperSize.A6:
					return Properties.Resources.PaperSize_A6;
				case PaperSize.B4:
					return Properties.Resources.PaperSize_B4;
				case PaperSize.B5:
					return Properties.Resources.PaperSize_B5;
				case PaperSize.Legal:
					return Properties.Resources.PaperSize_Legal;
				case PaperSize.Letter:
					return Properties.Resources.PaperSize_Letter;
				case PaperSize.Tabloid:
					return Properties.Resources.PaperSize_Tabloid;
				case PaperSize.AUTO:
					return Properties.Resources.PaperSize_AutoDetect;
				// Any size not listed above gets the user-defined label.
				default:
					return Properties.Resources.PaperSize_UserDefined;
			}
		}
        static internal object GetString(BlankPageDetectionLevel blankPageDetectionLevel)
        {
            switch (blankPageDetectionLevel)
            {
                case BlankPageDetectionLevel.Low:
                    return Properties.Resources.String_BlankPage_Low;
                case BlankPageDetectionLevel.Medium:
                    return Properties.Resources.String_BlankPage_Medium;
                case BlankPageDetectionLevel.High:
                    return Properties.Resources.String_BlankPage_High;
            }
            // Any value not matched by the switch gets the Low label, the same as Low itself.
            return Properties.Resources.String_BlankPage_Low;//デフォルトの削除レベル
        }
	}
}
