/*
 * Tracks the mouse position over the attached element while the left button is held. A left press
 * captures the mouse and starts copying each move's position into the bindable MousePosition
 * property, and a left release stops the copying and releases capture. OnAttached wires the press,
 * release, wheel and move handlers before any of this can happen, and OnDetaching removes them.
 */
namespace GalveTia.Wpf.Behaviors
{
    using System;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Interactivity;

    public class MouseTrackerBehavior : Behavior<FrameworkElement>
    {
        /// <summary>
        /// Assigned in the static constructor; it backs MousePosition so the tracked point goes
        /// through the dependency property system and can be bound.
        /// </summary>
        private static readonly DependencyProperty MousePositionProperty;
        protected override void OnAttached()
        {
            // handledEventsToo is false, so a release that another element has already marked
            // handled never reaches MouseLeftButtonUp.
            AssociatedObject.AddHandler(UIElement.MouseLeftButtonUpEvent,
                new MouseButtonEventHandler(MouseLeftButtonUp), false);

            AssociatedObject.AddHandler(UIElement.MouseWheelEvent,
                new MouseWheelEventHandler(MouseWheelEvent), false);

            AssociatedObject.AddHandler(UIElement.MouseMoveEvent,
                new MouseEventHandler(MouseEvent));
            // MouseDown fires for every button, so the handler filters for the left one before
            // starting a drag.
            AssociatedObject.MouseDown += AssociatedObject_MouseDown;
        }

        void AssociatedObject_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                this.MouseLeftButtonDown(this, e);
            }
        }
        protected override void OnDetaching()
        {
            AssociatedObject.RemoveHandler(UIElement.MouseLeftButtonDownEvent,
               new MouseButtonEventHandler(MouseLeftButtonDown));

            AssociatedObject.RemoveHandler(UIElement.MouseLeftButtonUpEvent,
                new MouseButtonEventHandler(MouseLeftButtonUp));

            AssociatedObject.RemoveHandler(UIElement.MouseMoveEvent,
                new MouseEventHandler(MouseEvent));

            AssociatedObject.RemoveHandler(UIElement.MouseWheelEvent,
                new MouseWheelEventHandler(MouseWheelEvent));

            AssociatedObject.MouseDown -= AssociatedObject_MouseDown;
        }

        private void MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Capture keeps MouseMove and button-up events coming to this element even after the
            // pointer leaves its bounds, so the position follows the whole drag.
            this.AssociatedObject.CaptureMouse();
            this.AssociatedObject.MouseMove += this.AssociatedObject_MouseMoveWhileDragging;
            // Marking the press handled stops it from bubbling further up the element tree.
            e.Handled = true;
        }

        private void MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.AssociatedObject.MouseMove -= this.AssociatedObject_MouseMoveWhileDragging;
            this.AssociatedObject.ReleaseMouseCapture();
            e.Handled = true;
        }

        private void AssociatedObject_MouseMoveWhileDragging(object sender, MouseEventArgs e)
        {

            // GetPosition is relative to the attached element's top-left corner, so it can be
            // negative or larger than the element while the pointer is captured outside it.
            this.MousePosition = e.GetPosition(this.AssociatedObject);
        }
   
        private void MouseWheelEvent(Object sender, MouseWheelEventArgs e)
        {
            // The wheel event is swallowed here, so ancestors of the element never receive it.
            e.Handled = true;
        }

        private void MouseEvent(Object sender, MouseEventArgs e)
        {
        }

        public Point MousePosition
        {
            get { return (Point)GetValue(MousePositionProperty); }
            set { this.SetValue(MousePositionProperty, value); }
        }
        static MouseTrackerBehavior()
        {
            // Registered without metadata, so MousePosition starts as the default Point (0,0).
            MousePositionProperty = DependencyProperty.Register("MousePosition", typeof(Point), typeof(MouseTrackerBehavior));
        }

        void _controlledObject_MouseMove(object sender, MouseEventArgs e)
        {
            this.MousePosition = e.GetPosition(this.AssociatedObject);
        }
    }
}
