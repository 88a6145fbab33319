/*
 * Contract for a named, disposable image effect. Process accepts either a whole Bitmap or a reader
 * plus a writer factory. The begin and end hooks take the image id and its control, and events
 * report updates and progress.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Diagnostics;
using Mivolix.Imaging.IO;

namespace DocumentCapture
{
    internal interface IBitmapEffect : IDisposable
    {
        string Name { get; }
        void OnBeginProcess(Guid imageId, EffectControl control);
        Bitmap Process(Bitmap bmp);
        void Process(IImageReader reader, IImageWriterFactory factory);
        void OnEndProcess(Guid imageId, EffectControl control);
        EffectControl CreateControl();
        event EventHandler Update;
        event ProgressChangedEventHandler ProgressChanged;
        bool IsCompletionRequired { get; }

    }
}
