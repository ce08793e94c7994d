using System;
using System.Windows;

namespace GalveTia.FENBETO
{
    
    // A class tailored to returning exceptions from the background thread, 
    // which cannot throw errors to the caller directly
    public class ExceptionEventArgs : RoutedEventArgs
    {
        public Exception Error { get; private set; }
        public ExceptionEventArgs(Exception err)
        {
            this.Error = err;
        }
        public override string ToString()
        {
            // Throws if constructed with a null exception.
            return Error.ToString();
        }

    }


}
