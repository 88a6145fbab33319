using System;
using System.Globalization;

namespace DocumentCapture
{
    /// <summary>
    /// One part of a FileNamingScheme; ToString gives its text.
    /// </summary>
    public interface INamingSchemeItem : ICloneable
    {
        bool IsDirectory { get; }
    }

    /// <summary>
    /// Fixed text, as a name part or as a folder.
    /// </summary>
    public class FixedStringCharacterNamingItem : INamingSchemeItem
    {
        readonly string text;

        public FixedStringCharacterNamingItem(string text, bool isDirectory)
        {
            this.text = text;
            IsDirectory = isDirectory;
        }

        public bool IsDirectory { get; private set; }

        public object Clone()
        {
            return MemberwiseClone();
        }

        public override string ToString()
        {
            return text;
        }
    }

    /// <summary>
    /// A date and time in the given format.
    /// </summary>
    public class DateTimeCharacterNamingItem : INamingSchemeItem
    {
        readonly DateTime dateTime;

        public DateTimeCharacterNamingItem(DateTime dateTime, string format)
        {
            this.dateTime = dateTime;
            Format = format;
        }

        public string Format { get; private set; }

        public bool IsDirectory
        {
            get { return false; }
        }

        public object Clone()
        {
            return MemberwiseClone();
        }

        public override string ToString()
        {
            return dateTime.ToString(Format, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// A number with leading zeros to the given digits, starting at Start.
    /// </summary>
    public class CounterCharacterNamingItem : INamingSchemeItem
    {
        public CounterCharacterNamingItem(int digits, int start)
        {
            Digits = digits;
            Start = start;
            Counter = start;
        }

        public int Digits { get; private set; }

        public int Start { get; private set; }

        public int Counter { get; set; }

        public bool IsDirectory
        {
            get { return false; }
        }

        public object Clone()
        {
            return MemberwiseClone();
        }

        public override string ToString()
        {
            return Counter.ToString("D" + Digits.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Text read from a barcode. Recognition is not offered, so it adds no text.
    /// </summary>
    public class BarcodeCharacterNamingItem : INamingSchemeItem
    {
        public object BarcodeSettings { get; set; }

        public bool IsDirectory { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }

        public override string ToString()
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Text read by OCR. Recognition is not offered, so it adds no text.
    /// </summary>
    public class OcrCharacterNamingItem : INamingSchemeItem
    {
        public object OcrSettings { get; set; }

        public bool IsDirectory { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }

        public override string ToString()
        {
            return string.Empty;
        }
    }
}
