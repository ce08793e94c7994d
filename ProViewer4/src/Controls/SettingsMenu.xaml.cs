/*
 * Builds the settings menu and runs its register tools. The constructor inserts two tabs built
 * from sequences of resource descriptors: "Application" at the front and "Sonar" at position 4. It
 * also fills the unit and hot key lists. The two private iterators yield those descriptors, and
 * most panels get their visibility from a binding to the view model's IsShowingAdvancedSettings.
 * The click handlers read address and offset text in decimal or 0x-prefixed hex and add the two
 * together. They then call named SDK methods on the sonar model to read, write or reset a
 * register, and a folder picker updates the temporary record directory.
 */
#region Using Directives

using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using GalveTia.Wpf.Helpers;
using System.Windows.Data;
using ProViewer4.ViewModels;
using GalveTia.Sonar;
using GalveTia.Unit;
using System.Windows;

#endregion // Using Directives

namespace ProViewer4.Controls
{
  /// <summary>
  /// Interaction logic for SettingsMenu.xaml
  /// </summary>
  public partial class SettingsMenu : UserControl
  {
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the SettingsMenu class.
    /// </summary>
    public SettingsMenu()
    {
      this.InitializeComponent();

      var viewModel = App.ApplicationViewModel;

      // Inserting at index 0 puts the Application tab ahead of every tab declared in XAML.
      this.TabControl.Items.Insert( 0, DynamicWpf.CreateTabItem( "Application", this.ApplicationSettings() ) );

      TabItem item = DynamicWpf.CreateTabItem( "Sonar", this.SonarSettings() );
      // The Sonar tab's visibility follows Wedge.IsNetworkSonarConnected on the application view
      // model, passed through VisToBool.
      item.SetBinding( VisibilityProperty, new Binding( "Wedge.IsNetworkSonarConnected" ) { Source = viewModel, Converter = new VisToBool() { Inverted = true, Not = false } } );
      // Index 4 is counted after the Application tab has been inserted, so at least four items
      // must already be present or the insert throws.
      this.TabControl.Items.Insert( 4, item );

      this.UnitSettings.ItemsSource = ProViewerViewModel.Unit.Configurations;
      // The window's hot keys are set up when it has loaded; they are listed when this menu shows.
      this.IsVisibleChanged += ( s, e ) =>
      {
        var window = Window.GetWindow( this );
        if ( this.IsVisible && window != null )
        {
          // ToList takes a snapshot, so bindings added later appear only the next time the menu
          // becomes visible. Bindings with mouse gestures are filtered out.
          this.HotKeys.ItemsSource = window.InputBindings.OfType<InputBinding>( ).Where( b => b.Gesture is KeyGesture ).ToList( );
        }
      };
    }

    #endregion // Constructors

    #region Private Methods

    /// <summary>
    /// Runs lazily, only when the returned sequence is enumerated, and yields four panels in
    /// display order.
    /// </summary>
    private IEnumerable<DynamicWpfResourceInfo> ApplicationSettings()
    {
      var viewModel = App.ApplicationViewModel;

      yield return new DynamicWpfResourceInfo()
      {
        Resource = "pack://application:,,,/ProViewer4;component/resources/ApplicationDisplaySettings.xaml",
        Context = viewModel
      };

      // One binding object is reused by the last three panels, so they show and hide together with
      // IsShowingAdvancedSettings.
      Binding binding = new Binding( "IsShowingAdvancedSettings" ) { Source = viewModel, Converter = new VisToBool() { Inverted = true, Not = false } };

      yield return new DynamicWpfResourceInfo()
      {
        Resource = "pack://application:,,,/ProViewer4;component/resources/FileSettings.xaml",
        Context = viewModel,
        ContentBindings = new DynamicWpfBindingInfo[] 
        { 
          new DynamicWpfBindingInfo() { property = UIElement.VisibilityProperty, element = "root", binding = binding } 
        }
      };

      yield return new DynamicWpfResourceInfo()
      {
        Resource = "pack://application:,,,/GalveTia.Sonar;component/resources/SonarSettings.xaml",
        Context = viewModel,
        ContentBindings = new DynamicWpfBindingInfo[] 
        { 
          new DynamicWpfBindingInfo() { property = FrameworkElement.DataContextProperty, element = "root", binding = new Binding( "Wedge" ) },
          new DynamicWpfBindingInfo() { property = UIElement.VisibilityProperty, element = "root", binding = binding } 
        }
      };

      yield return new DynamicWpfResourceInfo()
      {
        Resource = "pack://application:,,,/ProViewer4;component/resources/SonarDiscovery.xaml",
        Context = viewModel,
        ContentBindings = new DynamicWpfBindingInfo[] 
        { 
          new DynamicWpfBindingInfo() { property = UIElement.VisibilityProperty, element = "root", binding = binding }
        }
      };
    }

    /// <summary>
    /// Yields the sonar panels. The network panel has no visibility binding, the IP address panel
    /// follows expBinding, and the IP and hardware panels follow netExpBinding.
    /// </summary>
    private IEnumerable<DynamicWpfResourceInfo> SonarSettings()
    {
      var viewModel = App.ApplicationViewModel;

      Binding netExpBinding = new Binding( "IsShowingAdvancedSettings" )
      { Source = viewModel, Converter = new VisToBool() { Inverted = true, Not = false } };

      // Differs from netExpBinding only in the converter's Not setting.
      Binding expBinding = new Binding( "IsShowingAdvancedSettings" )
      { Source = viewModel, Converter = new VisToBool() { Inverted = true, Not = true } };

      yield return new DynamicWpfResourceInfo()
      {
        Resource = "pack://application:,,,/GalveTia.Sonar;component/resources/SonarNetworkSettings.xaml",
        Context = viewModel,
        ContentBindings = new DynamicWpfBindingInfo[] 
        { 
          new DynamicWpfBindingInfo() { property = FrameworkElement.DataContextProperty, element = "root", binding = new Binding( "Sonar" ) }
        }
      };

      yield return new DynamicWpfResourceInfo()
      {
        Resource = "pack://application:,,,/GalveTia.Sonar;component/resources/SonarIpAddress.xaml",
        Context = viewModel,
        ContentBindings = new DynamicWpfBindingInfo[] 
        { 
          new DynamicWpfBindingInfo() { property = FrameworkElement.DataContextProperty, element = "root", binding = new Binding( "Sonar" ) },
          new DynamicWpfBindingInfo() { property = UIElement.VisibilityProperty, element = "root", binding = expBinding }
        }
      };

      yield return new DynamicWpfResourceInfo()
      {
        Resource = "pack://application:,,,/GalveTia.Sonar;component/resources/SonarIpSettings.xaml",
        Context = viewModel,
        ContentBindings = new DynamicWpfBindingInfo[] 
        { 
          new DynamicWpfBindingInfo() { property = FrameworkElement.DataContextProperty, element = "root", binding = new Binding( "Sonar" ) },
          new DynamicWpfBindingInfo() { property = UIElement.VisibilityProperty, element = "root", binding = netExpBinding }
        }
      };

      yield return new DynamicWpfResourceInfo()
      {
        Resource = "pack://application:,,,/GalveTia.Sonar;component/resources/SonarHardwareSettings.xaml",
        Context = viewModel,
        ContentBindings = new DynamicWpfBindingInfo[] 
        { 
          new DynamicWpfBindingInfo() { property = FrameworkElement.DataContextProperty, element = "root", binding = new Binding( "Sonar" ) },
          new DynamicWpfBindingInfo() { property = UIElement.VisibilityProperty, element = "root", binding = netExpBinding }
        }
      };
    }

    /// <summary>
    /// Used to allow only decimal or 0x-prefixed hexadecimal numbers to be typed into a text box
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    void OnPreviewTextInput( object sender, TextCompositionEventArgs e )
    {
      TextBox me = sender as TextBox;
      // Checks the text as if the typed characters were appended at the end. Setting Handled to
      // true cancels the keystroke.
      string data = me.Text + e.Text;
      // The prefix test ignores case, so "0X" is accepted too.
      if ( data.StartsWith( "0x", true, CultureInfo.InvariantCulture ) )
      {
        if ( data.Length == 2 )
        {
          // A bare "0x" is let through so the user can go on typing hex digits.
          return;
        }

        uint temp;
        // For example "0x1F" passes, while "0x1G" or more than eight significant hex digits are
        // rejected.
        e.Handled = !uint.TryParse( data.Substring( 2 ), NumberStyles.HexNumber,
          CultureInfo.CurrentCulture, out temp );
      }
      else
      {
        uint temp;
        // Any text that does not parse as a uint is rejected, so "12a" or "4294967296" cannot be
        // typed.
        e.Handled = !uint.TryParse( data, NumberStyles.Integer,
          CultureInfo.CurrentCulture, out temp );
      }
    }

    /// <summary>
    /// Finds the view model.
    /// </summary>
    /// <returns>the view model</returns>
    private ProViewerViewModel FindViewModel()
    {
      // The data context may be the view model itself or an ObjectDataProvider that wraps it.
      // Anything else yields null.
      if ( this.DataContext is ProViewerViewModel )
        return this.DataContext as ProViewerViewModel;
      else if ( this.DataContext is ObjectDataProvider )
      {
        ObjectDataProvider provider = this.DataContext as ObjectDataProvider;
        return provider.ObjectInstance as ProViewerViewModel;
      }
      return null;
    }

    #endregion // Private Methods

    #region Event Handler Methods

    private void ReadClicked( object sender, RoutedEventArgs e )
    {
      // The address and offset must each fit in a ushort (0 to 65535). A bare "0x", or digits
      // that do not parse or lie above that, make the click do nothing.
      ushort FPGA_Addr;
      string data = this.FPGA_Addr.Text;
      if ( data.StartsWith( "0x", true, CultureInfo.InvariantCulture ) )
      {
        if ( data.Length == 2 )
        {
          return;
        }

        if ( !ushort.TryParse( data.Substring( 2 ),
            NumberStyles.HexNumber, CultureInfo.CurrentCulture, out FPGA_Addr ) )
        {
          return;
        }
      }
      else
      {
        // On a failed decimal parse, the click's routed event is marked handled before returning.
        e.Handled = !ushort.TryParse( data, NumberStyles.Integer,
          CultureInfo.CurrentCulture, out FPGA_Addr );
        if ( e.Handled )
        {
          return;
        }
      }

      ushort FPGA_Off;
      data = this.FPGA_Off.Text;
      if ( data.StartsWith( "0x", true, CultureInfo.InvariantCulture ) )
      {
        if ( data.Length == 2 )
        {
          return;
        }

        if ( !ushort.TryParse( data.Substring( 2 ),
            NumberStyles.HexNumber, CultureInfo.CurrentCulture, out FPGA_Off ) )
        {
          return;
        }
      }
      else
      {
        e.Handled = !ushort.TryParse( data, NumberStyles.Integer,
          CultureInfo.CurrentCulture, out FPGA_Off );
        if ( e.Handled )
        {
          return;
        }
      }

      // The sum is cast to ushort, so it wraps: address "0x100" plus offset "4" gives 260 (0x104),
      // but 65535 plus 2 gives 1.
      ushort FPGA = (ushort)( FPGA_Addr + FPGA_Off );

      ProViewerViewModel viewModel = this.FindViewModel();
      if ( viewModel == null )
        return;

      var sonar = viewModel.Sonar;
      if ( sonar == null )
        return;
      
      // With no SDK model there is nothing to call, so the click ends quietly.
      ZALVENOR.Sonar instance = sonar.SdkModel;
      if ( instance == null )
        return;

      // Calls the SDK method by name with the register number as the only argument. The uint
      // result goes to the callback.
      InternalSDKHelper.ExecuteInternalMethod<uint>( "ReadFPGARegister", instance, new object[] { FPGA }, ( uint value ) =>
      {
        // Shows the result twice, for example 255 becomes "255" in the value box and "0xFF" in the
        // label.
        FPGA_Val.Text = value.ToString( "D" );
        FPGA_Hex.Content = String.Format( "0x{0:X}", value );
      } );
    }

    /// <summary>
    /// Parses address and offset exactly as ReadClicked does, then also parses the value box to
    /// write.
    /// </summary>
    private void WriteClicked( object sender, RoutedEventArgs e )
    {
      ushort FPGA_Addr;
      string data = this.FPGA_Addr.Text;
      if ( data.StartsWith( "0x", true, CultureInfo.InvariantCulture ) )
      {
        if ( data.Length == 2 )
        {
          return;
        }

        if ( !ushort.TryParse( data.Substring( 2 ),
            NumberStyles.HexNumber, CultureInfo.CurrentCulture, out FPGA_Addr ) )
        {
          return;
        }
      }
      else
      {
        e.Handled = !ushort.TryParse( data, NumberStyles.Integer,
          CultureInfo.CurrentCulture, out FPGA_Addr );
        if ( e.Handled )
        {
          return;
        }
      }

      ushort FPGA_Off;
      data = this.FPGA_Off.Text;
      if ( data.StartsWith( "0x", true, CultureInfo.InvariantCulture ) )
      {
        if ( data.Length == 2 )
        {
          return;
        }

        if ( !ushort.TryParse( data.Substring( 2 ),
            NumberStyles.HexNumber, CultureInfo.CurrentCulture, out FPGA_Off ) )
        {
          return;
        }
      }
      else
      {
        e.Handled = !ushort.TryParse( data, NumberStyles.Integer,
          CultureInfo.CurrentCulture, out FPGA_Off );
        if ( e.Handled )
        {
          return;
        }
      }

      // The value uses the full uint range, unlike the ushort address and offset.
      uint FPGA_Val;
      data = this.FPGA_Val.Text;
      if ( data.StartsWith( "0x", true, CultureInfo.InvariantCulture ) )
      {
        if ( data.Length == 2 )
        {
          return;
        }

        if ( !uint.TryParse( data.Substring( 2 ),
            NumberStyles.HexNumber, CultureInfo.CurrentCulture, out FPGA_Val ) )
        {
          return;
        }
      }
      else
      {
        e.Handled = !uint.TryParse( data, NumberStyles.Integer,
          CultureInfo.CurrentCulture, out FPGA_Val );
        if ( e.Handled )
        {
          return;
        }
      }

      ushort FPGA = (ushort)( FPGA_Addr + FPGA_Off );

      // Unlike the read and reset handlers, this only accepts a data context that is the view
      // model itself, so an ObjectDataProvider context ends the click here.
      ProViewerViewModel viewModel = this.DataContext as ProViewerViewModel;
      if ( viewModel == null )
        return;

      var sonar = viewModel.Sonar;
      if ( sonar == null )
        return;

      ZALVENOR.Sonar instance = sonar.SdkModel;
      if ( instance == null )
        return;
      
      // Passes the register number and the value. The uint response from the SDK replaces the
      // typed value in both decimal and hex.
      InternalSDKHelper.ExecuteInternalMethod<uint>( "WriteFPGARegister", instance, new object[] { FPGA, FPGA_Val }, ( uint resp ) =>
      {
        this.FPGA_Val.Text = resp.ToString( "D" );
        FPGA_Hex.Content = String.Format( "0x{0:X}", resp );
      } );
    }

    private void ResetClicked( object sender, RoutedEventArgs e )
    {
      ProViewerViewModel viewModel = this.FindViewModel();
      // A missing view model or sonar leaves instance null, so the click does nothing.
      ZALVENOR.Sonar instance = viewModel == null || viewModel.Sonar == null ? null : viewModel.Sonar.SdkModel;
      if ( instance == null )
        return;

      // The reset takes no arguments, and its completion callback does nothing.
      InternalSDKHelper.ExecuteInternalMethod( "ResetFPGA", instance, new object[0], () => { } );
    }

    private void Button_Click( object sender, RoutedEventArgs e )
    {
      ProViewerViewModel viewModel = this.FindViewModel();
      using ( System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog() )
      {
        // The dialog opens at the current temporary record directory.
        folderBrowserDialog.SelectedPath = viewModel.TemporaryRecordDirectory;
        folderBrowserDialog.ShowNewFolderButton = true;
        // Cancelling or closing the dialog leaves the directory unchanged, and the using block
        // disposes of the dialog on every path.
        if ( folderBrowserDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK )
          return;

        viewModel.TemporaryRecordDirectory = folderBrowserDialog.SelectedPath;
      }
    }

    #endregion // Event Handler Methods
  }
}
