/*
 * Wraps a WPF dependency-property change notification in an EventArgs subclass so it can travel
 * through ordinary .NET event handlers.
 */
namespace CameraEnhanced.ZenneRa
{
    using System;
    using System.Windows;

    public class BindingChangedEventArgs : EventArgs
    {
        public BindingChangedEventArgs(DependencyPropertyChangedEventArgs e)
        {
            this.EventArgs = e;
        }

        public DependencyPropertyChangedEventArgs EventArgs
        {
            get;
            private set;
        }
    }
}
