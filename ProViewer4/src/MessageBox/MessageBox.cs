/*
 * Defines how the program informs and questions the user, and a WPF implementation of it. Every
 * method goes through Show, which runs on the current application's dispatcher, waits there for
 * the user, owns the box by the main window when there is one, and returns the button pressed. A
 * null caption falls back to the product name captured when the instance was made.
 */
using System;
using System.Windows;

namespace ProViewer4.MessageBox
{
    public enum MessageResult
    {
        Yes,
        No
    }

    /// <summary>
    /// How the program tells the user things and asks questions.
    /// </summary>
    public interface IInterlocution
    {
        void NotifyUser(string message, string caption);
        void NotifyUserOfMistake(string message);
        void NotifyUserOfError(string message);
        void NotifyUserOfError(string message, string caption);
        void NotifyUserOfError(Exception exception);
        void WarnUser(string message, string detail, string caption);
        MessageResult AskYesOrNo(string question, MessageResult defaultAnswer);
    }

    /// <summary>
    /// Message boxes over the main window, on the UI thread.
    /// </summary>
    public class MessageBox : IInterlocution
    {
        private readonly string _title;

        /// <summary>
        /// Instances come only from GetNewInstance.
        /// </summary>
        private MessageBox(string title)
        {
            _title = title;
        }

        public static IInterlocution GetNewInstance(App app)
        {
            return new MessageBox(app.ProductName);
        }

        public void NotifyUser(string message, string caption)
        {
            Show(message, caption ?? _title, MessageBoxImage.Information);
        }

        public void NotifyUserOfMistake(string message)
        {
            Show(message, _title, MessageBoxImage.Exclamation);
        }

        public void NotifyUserOfError(string message)
        {
            NotifyUserOfError(message, null);
        }

        public void NotifyUserOfError(string message, string caption)
        {
            Show(message, caption ?? _title, MessageBoxImage.Error);
        }

        public void NotifyUserOfError(Exception exception)
        {
            // Only the exception's message is shown.
            NotifyUserOfError(exception.Message, null);
        }

        public void WarnUser(string message, string detail, string caption)
        {
            // Any detail follows the message after a blank line.
            Show(string.IsNullOrEmpty(detail) ? message : message + Environment.NewLine + Environment.NewLine + detail, caption ?? _title, MessageBoxImage.Warning);
        }

        public MessageResult AskYesOrNo(string question, MessageResult defaultAnswer)
        {
            // The default answer chooses which of the two buttons is the default.
            var answer = Show(question, _title, MessageBoxImage.Question, MessageBoxButton.YesNo,
                defaultAnswer == MessageResult.Yes ? MessageBoxResult.Yes : MessageBoxResult.No);
            // Any result other than Yes counts as No.
            return answer == MessageBoxResult.Yes ? MessageResult.Yes : MessageResult.No;
        }

        private static MessageBoxResult Show(string message, string caption, MessageBoxImage image,
            MessageBoxButton buttons = MessageBoxButton.OK, MessageBoxResult defaultResult = MessageBoxResult.OK)
        {
            // Invoke blocks the calling thread until the box closes; on the UI thread it runs the
            // box directly.
            return Application.Current.Dispatcher.Invoke(() =>
            {
                var owner = Application.Current.MainWindow;
                // Without a main window the box is shown unowned.
                return owner != null
                    ? System.Windows.MessageBox.Show(owner, message, caption, buttons, image, defaultResult)
                    : System.Windows.MessageBox.Show(message, caption, buttons, image, defaultResult);
            });
        }
    }
}
