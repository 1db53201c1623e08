using System;
using Ixmeno.Windows;
using Ixmeno.Graphics;
using Ixmeno.Audio;
using Ixmeno.Network;
using Ixmeno.Input;
using Ixmeno.Time;

namespace Ixmeno.Factories {
  /// <summary>
  /// Win32 is the only platform with devices; Unspecified is accepted only by the static ShowErrorBox,
  /// so every other default branch below is reached with Unspecified or a value cast to Platform.
  /// </summary>
  public enum Platform { Win32, Unspecified };

  public class DeviceFactory {
    private Platform platform;

    /// <summary>
    /// Changing Platform after construction changes which devices later Create calls build; devices
    /// made earlier are unaffected.
    /// </summary>
    public Platform Platform { get { return platform; } set { platform = value; } }

    /// <summary>
    ///   The environment platform on which this application is being run.
    /// </summary>
    public static readonly DeviceFactory CurrentPlatform =
      new DeviceFactory(System.Environment.OSVersion.Platform);

    /// <summary>Creates a new device factory.</summary>
    /// <param name="platform">
    ///   The platform for which devices will be created.
    /// </param>
    /// <remarks>See the CurrentPlatform static member.</remarks>
    public DeviceFactory(Platform platform) {
      this.platform = platform;
    }

    /// <summary>
    /// Maps the runtime PlatformID onto the narrower Platform enum; both Win32Windows and Win32NT
    /// become Win32, and so does Unix (Mono); any other value throws NotSupportedException, so
    /// CurrentPlatform's static initializer fails on such systems.
    /// </summary>
    public DeviceFactory(PlatformID platform) {
      switch (platform) {
        case PlatformID.Win32Windows:
        case PlatformID.Win32NT:
        case PlatformID.Unix:
          this.platform = Platform.Win32;
          break;
        default:
          throw new NotSupportedException("The platform \"" + platform +
            "\" is not supported.");
      }
    }

    // Static type methods.

    public static void ShowErrorBox(Exception e, Platform platform) {
      switch (platform) {
        case Platform.Win32:
        case Platform.Unspecified:
          DorsaTor.ErrorBox.Show(e);
          break;
        default:
          throw new NotSupportedException(
            "Unable to show error box for platform '" + platform + "'.");
      }
    }

    // Non-static type methods.

    public Window CreateWindow(string caption, System.Drawing.Point location,
      System.Drawing.Size size, bool maximized, bool resizable, string iconFile) {
      switch (platform) {
        case Platform.Win32:
          return new Win32Window(caption, location, size, maximized, resizable, iconFile);
        default:
          throw new NotSupportedException(
            "Unable to create window for platform '" + platform + "'.");
      }
    }

    public Display CreateDisplay(Window window, bool windowed, ScreenMode fullscreenMode,
      bool verticalSync, AntialiasMode antialiasMode, int adapter, bool noFullScreen) {
      switch (platform) {
        case Platform.Win32:
          // The window must be a Win32BaseWindow, normally one made by CreateWindow on this
          // factory; any other Window type throws InvalidCastException here.
          return new Win32Display((Win32BaseWindow)window, windowed,
            fullscreenMode, verticalSync, antialiasMode, adapter, noFullScreen);
        default:
          throw new NotSupportedException(
            "Unable to create display for platform '" + platform + "'.");
      }
    }

    public Mouse CreateMouse(Window window, bool hideCursor) {
      switch (platform) {
        case Platform.Win32:
          // Same cast rule as CreateDisplay: the window must come from the Win32 side or the cast
          // throws.
          return new Win32Mouse((Win32BaseWindow)window, hideCursor);
        default:
          throw new NotSupportedException(
            "Unable to create mouse for platform '" + platform + "'.");
      }
    }

    public Keyboard CreateKeyboard(Window window) {
      switch (platform) {
        case Platform.Win32:
          return new Win32Keyboard((Win32BaseWindow)window);
        default:
          throw new NotSupportedException(
            "Unable to create keyboard for platform \"" + platform + "\".");
      }
    }

    public Clock CreateClock() {
      switch (platform) {
        case Platform.Win32:
          return new Win32Clock();
        default:
          throw new NotSupportedException(
            "Unable to create clock for platform \"" + platform + "\".");
      }
    }

    public Squawker CreateSquawker(Window window) {
      switch (platform) {
        case Platform.Win32:
          // The squawker is tied to a Win32BaseWindow, so it needs a window from the Win32 side
          // like the display and input devices.
          return new Win32Squawker((Win32BaseWindow)window);
        default:
          throw new NotSupportedException(
             "Unable to create squawker for platform '" + platform + "'.");
      }
    }

    public NetworkMessenger CreateNetworkMessenger(int appID, int port) {
      switch (platform) {
        case Platform.Win32:
          return new Win32NetworkMessenger(
            appID, port);
        default:
          throw new NotSupportedException(
            "Unable to create network messenger for platform '" + platform + "'.");
      }
    }

    /// <summary>
    /// Leaves the port choice to Win32NetworkMessenger; use the overload above to fix the port.
    /// </summary>
    public NetworkMessenger CreateNetworkMessenger(int appID) {
      switch (platform) {
        case Platform.Win32:
          return new Win32NetworkMessenger(appID);
        default:
          throw new NotSupportedException(
            "Unable to create network messenger for platform '" + platform + "'.");
      }
    }

    public void ShowErrorBox(string message) {
      switch (platform) {
        case Platform.Win32:
          DorsaTor.ErrorBox.Show(message);
          break;
        default:
          throw new NotSupportedException(
            "Unable to show error box for platform '" + platform + "'.");
      }
    }
  }
}
