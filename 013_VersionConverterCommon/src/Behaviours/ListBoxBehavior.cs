/*
 * Adds an attached Autoscroll property that keeps a ListBox scrolled to its last item. Setting the
 * property to true creates one AutoScrollHandler per ListBox and stores it in a static dictionary.
 * The handler listens to the Items collection and finds the nearest ScrollViewer in the visual
 * tree. On an Add, or on a Reset that leaves items, it queues one scroll to the end on the
 * dispatcher. The Loaded and Unloaded hooks drop the handler while the list box is out of the tree
 * and rebuild it when the list box returns.
 */
namespace VersionConverter.Common.Behaviours
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Windows.Controls;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Threading;
    using MahApps.Metro.Controls;
    
    public class ListBoxBehavior
    {
        /// <summary>
        /// Defaults to false and binds two-way by default. WPF calls AutoscrollChangedCallback only
        /// when the value actually changes, so setting true twice does not attach the Loaded and
        /// Unloaded handlers twice.
        /// </summary>
        public static readonly DependencyProperty AutoscrollProperty = DependencyProperty.RegisterAttached(
            "Autoscroll", typeof(bool), typeof(ListBoxBehavior), new FrameworkPropertyMetadata(false, AutoscrollChangedCallback) { BindsTwoWayByDefault = true });

        /// <summary>
        /// Keyed by ListBox instance and holds strong references, so an entry stays alive until
        /// Unsubscribe removes it. There is no locking, so it is only touched from the element's
        /// dispatcher callbacks.
        /// </summary>
        private static readonly Dictionary<ListBox, AutoScrollHandler> HandlersDict = new Dictionary<ListBox, AutoScrollHandler>();

        private static void AutoscrollChangedCallback(System.Windows.DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            // Fails at the moment the property is set on any element that is not a ListBox.
            if (!(dependencyObject is ListBox listBox)){
                throw new InvalidOperationException("Dependency object is not ListBox.");
            }

            // Loaded and Unloaded stay hooked while the value is true, so the handler is torn down
            // on Unloaded and rebuilt on the next Loaded.
            if ((bool)args.NewValue){
                Subscribe(listBox);
                listBox.Unloaded += ListBoxOnUnloaded;
                listBox.Loaded += ListBoxOnLoaded;
            }
            else
            {
                Unsubscribe(listBox);
                listBox.Unloaded -= ListBoxOnUnloaded;
                listBox.Loaded -= ListBoxOnLoaded;
            }
        }

        private static void Subscribe(ListBox listBox)
        {
            // This guards against duplicate handlers. For example, when Autoscroll is set in XAML
            // before load, the callback subscribes first and the later Loaded event finds the key
            // and returns.
            if (HandlersDict.ContainsKey(listBox)){
                return;
            }

            var handler = new AutoScrollHandler(listBox);
            HandlersDict[listBox] = handler;
            // Scrolls at once for items already present. If the list box is not loaded yet,
            // _scroll is still null, so this falls back to ScrollIntoView.
            handler.ScrollToEnd();
        }

        private static void Unsubscribe(ListBox listBox)
        {
            if (!HandlersDict.TryGetValue(listBox, out var handler)){
                return;
            }

            // Dispose detaches the collection and Loaded events before the entry is dropped.
            handler.Dispose();
            HandlersDict.Remove(listBox);
        }

        private static void ListBoxOnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            var listBox = (ListBox)sender;
            // The event handlers are static and shared by every list box, so the current property
            // value decides whether this one still wants autoscroll.
            if (GetAutoscroll(listBox)){
                Subscribe(listBox);
            }
        }

        private static void ListBoxOnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            var listBox = (ListBox)sender;
            if (GetAutoscroll(listBox)){
                Unsubscribe(listBox);
            }
        }

        public static void SetAutoscroll(System.Windows.DependencyObject element, bool value)
        {
            element.SetValue(AutoscrollProperty, value);
        }

        public static bool GetAutoscroll(System.Windows.DependencyObject element)
        {
            return (bool)element.GetValue(AutoscrollProperty);
        }

        private class AutoScrollHandler : System.IDisposable
        {
            /// <summary>
            /// Coalesces change notifications: while a scroll is queued, further changes are
            /// ignored until the queued action runs and clears the flag. For example, adding 100
            /// items in one loop queues a single scroll.
            /// </summary>
            private bool _scrollToEndWasFired;
            private ListBox _listBox;
            private ScrollViewer _scroll;
            private bool _isDisposed;
            /// <summary>
            /// A no-op placeholder until FindScroll chooses between the ScrollViewer and
            /// ScrollIntoView strategies.
            /// </summary>
            private Action _scrollAction = () => { };

            public AutoScrollHandler(ListBox listBox)
            {
                _listBox = listBox;
                // Template children, including any ScrollViewer, exist only after loading, so the
                // search and the collection subscription wait for Loaded when needed.
                if (_listBox.IsLoaded){
                    FindScroll();
                }
                else{
                    _listBox.Loaded += DelayFindScroll;
                }
            }

            private void DelayFindScroll(object sender, RoutedEventArgs e)
            {
                // Unhooks itself so the search runs once per handler.
                _listBox.Loaded -= DelayFindScroll;
                FindScroll();
            }

            private void FindScroll()
            {
                ((INotifyCollectionChanged)_listBox.Items).CollectionChanged += OnCollectionChanged;
                _scroll = FindScrollViewer(_listBox);
                _scrollAction = _scroll == null ? new Action(ScrollActionWithoutScroll) : new Action(ScrollActionWithScroll);
            }

            /// <summary>
            /// Breadth-first search that can return the root itself and otherwise returns the
            /// shallowest ScrollViewer. It returns null when the tree contains none.
            /// </summary>
            private static ScrollViewer FindScrollViewer(DependencyObject root)
            {
                var queue = new Queue<DependencyObject>(new[] { root });
                do
                {
                    var item = queue.Dequeue();
                    if (item is ScrollViewer viewer){
                        return viewer;
                    }

                    for (var i = 0; i < VisualTreeHelper.GetChildrenCount(item); i++){
                        queue.Enqueue(VisualTreeHelper.GetChild(item, i));
                    }
                } while (queue.Count > 0);

                return null;
            }

            private void ScrollActionWithScroll()
            {
                // A scroll queued before Dispose can still run afterwards, when _scroll and
                // _listBox are null, so it exits early.
                if (_isDisposed){
                    return;
                }

                _scroll.ScrollToBottom();
                _scrollToEndWasFired = false;
            }

            private void ScrollActionWithoutScroll()
            {
                if (_isDisposed){
                    return;
                }

                _listBox.ScrollIntoView(_listBox.Items[_listBox.Items.Count - 1]);
                _scrollToEndWasFired = false;
            }

            private void OnCollectionChanged(object o, NotifyCollectionChangedEventArgs args)
            {
                if (_scrollToEndWasFired){
                    return;
                }

                // Clear raises Reset with zero items, so it does not scroll. Remove, Replace and
                // Move are ignored.
                if (args.Action == NotifyCollectionChangedAction.Add || (args.Action == NotifyCollectionChangedAction.Reset && _listBox.Items.Count != 0))
                {
                    _scrollToEndWasFired = true;
                    // ApplicationIdle is below layout and render priority, so the scroll runs
                    // after the new items have been laid out.
                    _listBox.BeginInvoke(_scrollAction, DispatcherPriority.ApplicationIdle);
                }
            }

            public void ScrollToEnd()
            {
                // With no items there is nothing to scroll to.
                if (_listBox.Items.Count == 0){
                    return;
                }

                if (_scroll != null){
                    _scroll.ScrollToBottom();
                }
                else{
                    _listBox.ScrollIntoView(_listBox.Items[_listBox.Items.Count - 1]);
                }
            }

            public void Dispose()
            {
                // A second Dispose call does nothing.
                if (_isDisposed){
                    return;
                }

                _isDisposed = true;
                // Covers a handler disposed before its deferred Loaded ever fired.
                _listBox.Loaded -= DelayFindScroll;
                ((INotifyCollectionChanged)_listBox.Items).CollectionChanged -= OnCollectionChanged;
                _scroll = null;
                _listBox = null;
            }
        }
    }
}
