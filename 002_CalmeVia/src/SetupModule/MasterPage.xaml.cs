/*
 * A WPF user control that acts as a page frame, with six dependency properties a hosting page
 * fills from XAML or bindings. Header, list and editor are untyped object slots, so any element or
 * view model can be placed in them. The remaining properties are an editor column width and two
 * flags for new and delete. The CLR properties only wrap GetValue and SetValue, and no
 * registration adds a change callback.
 */
using System.Windows;
using System.Windows.Controls;

namespace CalmeVia.SetupModule
{
    /// <summary>
    /// The shared page shell of this module: a header, a list and an editor.
    /// </summary>
    public partial class MasterPage : UserControl
    {
        /// <summary>
        /// The three content slots are registered without metadata, so each starts as null until a
        /// page sets it.
        /// </summary>
        public static readonly DependencyProperty ListContentProperty = DependencyProperty.Register("ListContent", typeof(object), typeof(MasterPage));
        public static readonly DependencyProperty EditorContentProperty = DependencyProperty.Register("EditorContent", typeof(object), typeof(MasterPage));
        public static readonly DependencyProperty HeaderContentProperty = DependencyProperty.Register("HeaderContent", typeof(object), typeof(MasterPage));
        /// <summary>
        /// GridLength lets a caller give pixels, star or Auto. The default here is a fixed 440
        /// pixel width.
        /// </summary>
        public static readonly DependencyProperty EditorWidthProperty = DependencyProperty.Register("EditorWidth", typeof(GridLength), typeof(MasterPage),
            new PropertyMetadata(new GridLength(440)));
        /// <summary>
        /// AllowNew and AllowDelete both default to true, so a page that sets neither keeps both
        /// actions.
        /// </summary>
        public static readonly DependencyProperty AllowNewProperty = DependencyProperty.Register("AllowNew", typeof(bool), typeof(MasterPage), new PropertyMetadata(true));
        public static readonly DependencyProperty AllowDeleteProperty = DependencyProperty.Register("AllowDelete", typeof(bool), typeof(MasterPage), new PropertyMetadata(true));

        public MasterPage()
        {
            InitializeComponent();
        }

        public object ListContent
        {
            get { return GetValue(ListContentProperty); }
            set { SetValue(ListContentProperty, value); }
        }

        public object EditorContent
        {
            get { return GetValue(EditorContentProperty); }
            set { SetValue(EditorContentProperty, value); }
        }

        public object HeaderContent
        {
            get { return GetValue(HeaderContentProperty); }
            set { SetValue(HeaderContentProperty, value); }
        }

        public GridLength EditorWidth
        {
            // The cast never sees null because the property has a value type and a metadata
            // default.
            get { return (GridLength)GetValue(EditorWidthProperty); }
            set { SetValue(EditorWidthProperty, value); }
        }

        public bool AllowNew
        {
            get { return (bool)GetValue(AllowNewProperty); }
            set { SetValue(AllowNewProperty, value); }
        }

        public bool AllowDelete
        {
            get { return (bool)GetValue(AllowDeleteProperty); }
            set { SetValue(AllowDeleteProperty, value); }
        }
    }
}
