// Stand-in for the Material Design in XAML library: a snackbar that shows the messages of its
// queue one at a time, each for its duration (3 seconds unless given), with an optional action
// button.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Threading;

namespace MaterialDesignThemes.Wpf
{
    public class Snackbar : Control
    {
        public static readonly DependencyProperty MessageQueueProperty = DependencyProperty.Register(
            nameof(MessageQueue), typeof(SnackbarMessageQueue), typeof(Snackbar),
            new PropertyMetadata(null, (d, e) => ((Snackbar)d).Attach((SnackbarMessageQueue)e.OldValue, (SnackbarMessageQueue)e.NewValue)));

        readonly DispatcherTimer _timer = new DispatcherTimer();
        SnackbarMessageQueue.Message _current;

        static Snackbar()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Snackbar), new FrameworkPropertyMetadata(typeof(Snackbar)));
        }

        public Snackbar()
        {
            Visibility = Visibility.Collapsed;
            _timer.Tick += (sender, e) => ShowNext();
        }

        public SnackbarMessageQueue MessageQueue
        {
            get { return (SnackbarMessageQueue)GetValue(MessageQueueProperty); }
            set { SetValue(MessageQueueProperty, value); }
        }

        void Attach(SnackbarMessageQueue oldQueue, SnackbarMessageQueue newQueue)
        {
            if (oldQueue != null)
                oldQueue.Enqueued -= OnEnqueued;
            if (newQueue != null)
            {
                newQueue.Enqueued += OnEnqueued;
                OnEnqueued();
            }
        }

        // A message may be queued from any thread; it is shown on this control's thread.
        void OnEnqueued()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!_timer.IsEnabled)
                    ShowNext();
            }));
        }

        void ShowNext()
        {
            _timer.Stop();
            _current = MessageQueue?.TakeNext();
            if (_current == null)
            {
                Visibility = Visibility.Collapsed;
                return;
            }
            Visibility = Visibility.Visible;
            ApplyTemplate();
            if (GetTemplateChild("PART_Message") is ContentPresenter message)
                message.Content = _current.Content;
            if (GetTemplateChild("PART_Action") is ButtonBase action)
            {
                action.Content = _current.ActionContent;
                action.Visibility = _current.ActionContent == null ? Visibility.Collapsed : Visibility.Visible;
            }
            _timer.Interval = _current.Duration ?? TimeSpan.FromSeconds(3);
            _timer.Start();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (GetTemplateChild("PART_Action") is ButtonBase action)
                action.Click += (sender, e) =>
                {
                    var shown = _current;
                    ShowNext();
                    shown?.ActionHandler?.Invoke(shown.ActionArgument);
                };
        }
    }

    public class SnackbarMessageQueue
    {
        internal class Message
        {
            public object Content, ActionContent, ActionArgument;
            public Action<object> ActionHandler;
            public TimeSpan? Duration;
        }

        readonly List<Message> _pending = new List<Message>();

        internal event Action Enqueued;

        /// <summary>A promoted message goes before those waiting; unless neverConsiderToBeDuplicate,
        /// a message whose content is already waiting is dropped.</summary>
        public void Enqueue(object content, object actionContent, Action<object> actionHandler, object actionArgument,
            bool promote, bool neverConsiderToBeDuplicate, TimeSpan? durationOverride = null)
        {
            var message = new Message
            {
                Content = content,
                ActionContent = actionContent,
                ActionHandler = actionHandler,
                ActionArgument = actionArgument,
                Duration = durationOverride,
            };
            lock (_pending)
            {
                if (!neverConsiderToBeDuplicate && _pending.Exists(m => Equals(m.Content, content)))
                    return;
                _pending.Insert(promote ? 0 : _pending.Count, message);
            }
            Enqueued?.Invoke();
        }

        internal Message TakeNext()
        {
            lock (_pending)
            {
                if (_pending.Count == 0)
                    return null;
                var next = _pending[0];
                _pending.RemoveAt(0);
                return next;
            }
        }
    }

    /// <summary>{MessageQueue} in XAML: a new, empty queue.</summary>
    public class MessageQueueExtension : MarkupExtension
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new SnackbarMessageQueue();
        }
    }
}
