// Stand-in for the Material Design in XAML library: a host with a right-hand drawer only. The
// drawer opens on OpenDrawerCommand and closes when IsRightDrawerOpen is cleared or the dimmed
// area beside it is clicked.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MaterialDesignThemes.Wpf
{
    public class DrawerHost : ContentControl
    {
        public static readonly RoutedCommand OpenDrawerCommand = new RoutedCommand(nameof(OpenDrawerCommand), typeof(DrawerHost));

        public static readonly DependencyProperty RightDrawerContentProperty = DependencyProperty.Register(
            nameof(RightDrawerContent), typeof(object), typeof(DrawerHost));

        public static readonly DependencyProperty IsRightDrawerOpenProperty = DependencyProperty.Register(
            nameof(IsRightDrawerOpen), typeof(bool), typeof(DrawerHost),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        static DrawerHost()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DrawerHost), new FrameworkPropertyMetadata(typeof(DrawerHost)));
            // Only the right drawer exists: a parameter naming another side is ignored.
            CommandManager.RegisterClassCommandBinding(typeof(DrawerHost), new CommandBinding(OpenDrawerCommand, (sender, e) =>
            {
                if (!(e.Parameter is Dock dock) || dock == Dock.Right)
                    ((DrawerHost)sender).IsRightDrawerOpen = true;
            }));
        }

        public object RightDrawerContent
        {
            get { return GetValue(RightDrawerContentProperty); }
            set { SetValue(RightDrawerContentProperty, value); }
        }

        public bool IsRightDrawerOpen
        {
            get { return (bool)GetValue(IsRightDrawerOpenProperty); }
            set { SetValue(IsRightDrawerOpenProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (GetTemplateChild("PART_Scrim") is UIElement scrim)
                scrim.MouseLeftButtonUp += (sender, e) => IsRightDrawerOpen = false;
        }
    }
}
