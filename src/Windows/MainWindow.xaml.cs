/*
 * Launcher window that fetches the online version list on load, compares it with the local install
 * and shows the Install, Update, Launch or Uninstall buttons to match. Installing and updating
 * both go through DownloadAsync, which hides the buttons, shows Downloader progress and refreshes
 * the status afterwards. Uninstalling empties the install folder. Versioning.Initialize must have
 * run so the install paths are set. Any left click on the window that no child control has handled
 * drags the borderless window.
 */
using ZenteRa.Utility;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace ZenteRa.Windows;

/// <summary>
/// Logica di interazione per MainWindow.xaml
/// </summary>
public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
        // The content starts collapsed at zero height and is revealed by AnimateIngress once the
        // version check ends.
        InnerContainer.Height = 0;
        InnerContainer.Visibility = Visibility.Collapsed;
        Progressbar.Visibility = Visibility.Hidden;

        Loaded += OnLoaded;
        MouseDown += OnHeaderGrab;
        BtnClose.Click += OnClose;
        BtnMinimize.Click += OnMinimize;

    }

    #region Animations
    private void AnimateLogo(bool stop = false)
    {
        if (stop)
        {
            ZenroroLogoImage.BeginAnimation(WidthProperty, null);
            ZenroroLogoImage.BeginAnimation(HeightProperty, null);
            return;
        }

        // Pulses the logo to 20 units larger and back every half second until stopped. The stop
        // branch passes null to remove the animation, so the size returns to its base value.
        DoubleAnimation animation = new()
        {
            Duration = TimeSpan.FromSeconds(0.5),
            RepeatBehavior = RepeatBehavior.Forever,
            From = ZenroroLogoImage.Width,
            To = ZenroroLogoImage.Width + 20,
            AutoReverse = true
        };
        ZenroroLogoImage.BeginAnimation(WidthProperty, animation);
        ZenroroLogoImage.BeginAnimation(HeightProperty, animation);
    }

    private void AnimateIngress()
    {
        DoubleAnimation animation = new()
        {
            Duration = TimeSpan.FromSeconds(0.15),
            From = 0,
            To = 100,
        };
        InnerContainer.BeginAnimation(HeightProperty, animation);
    }

    #endregion

    private void RefreshInstallStatus()
    {
        bool isInstalled = Versioning.IsInstalled(out Version? installedVersion);
        if (!Versioning.GetLatestVersion(out VersionInfo latest))
        {
            ButtonsContainer.Visibility = Visibility.Collapsed;
            Info.Text = "Impossibile ottenere le versioni disponibili";
            return;
        }

        // Version equality compares values, so a null installed version never matches and counts
        // as not the latest.
        bool isLatestVersion = latest.Version == installedVersion;

        // Install shows only when nothing is installed. For an existing install, either Update or
        // Launch shows, never both, and Uninstall shows with either one.
        BtnInstall.Visibility = isInstalled ? Visibility.Collapsed : Visibility.Visible;
        BtnUpdate.Visibility = isInstalled && !isLatestVersion ? Visibility.Visible : Visibility.Collapsed;
        BtnLaunch.Visibility = isInstalled && isLatestVersion ? Visibility.Visible : Visibility.Collapsed;
        BtnUninstall.Visibility = isInstalled ? Visibility.Visible : Visibility.Collapsed;

        Info.Text = isInstalled ? isLatestVersion ? "Ultima versione installata" : "Aggiornamento disponibile" : "Nessuna installazione trovata";

        UpdateLayout();
    }

    private async void DownloadAsync()
    {
        VersionInfo[]? versions = await Versioning.GetOnlineVersionsAsync(false);

        // With no version list the method returns without any message and leaves the UI unchanged.
        if (versions == null) return;

        // Close is disabled for the duration, so the close button cannot shut the app down during
        // download or extraction.
        BtnClose.IsEnabled = false;
        ButtonsContainer.Visibility = Visibility.Collapsed;
        Progressbar.Visibility = Visibility.Visible;
        Info.Text = "Scaricamento dell'ultima versione...";


        Versioning.GetLatestVersion(out VersionInfo latest);

        string req = Versioning.GetRequestForVersion(latest);

        Console.WriteLine(req);

        using Downloader downloader = new(req, Versioning.GetInstallFolder(), latest);

        bool installed = await downloader.TryDownloadAsync((progress, text) =>
        {
            Progressbar.SetProgress(progress);
            Info.Text = text;
        });

        ButtonsContainer.Visibility = Visibility.Visible;
        Progressbar.Visibility = Visibility.Hidden;

        BtnClose.IsEnabled = true;

        RefreshInstallStatus();

        if (!installed) MessageBox.Show(this, "Installazione non riuscita.", "Errore", MessageBoxButton.OK, MessageBoxImage.Error);
    }

    private void Update()
    {
        bool isInstalled = Versioning.IsInstalled(out Version? installedVersion);
        Versioning.GetLatestVersion(out VersionInfo latest);

        // Skips the download when the installed version is at or above the latest. A null
        // installed version compares as not greater, so it never stops the download.
        if (isInstalled && latest.Version <= installedVersion) return;

        DownloadAsync();
    }

    private void LaunchApp()
    {
        // Starts the first .exe in the install folder other than the file excluded by name, then
        // shuts the launcher down; First throws if no such file exists.
        string path = Directory.GetFiles(Versioning.GetInstallFolder(), "*.exe").First(f => Path.GetFileName(f) != "UnityCrashHandler64.exe");
        ProcessStartInfo info = new ProcessStartInfo(path);

        Process.Start(info);

        Application.Current.Shutdown();
    }

    private void DeleteInstallation()
    {
        MessageBoxResult answer = MessageBox.Show(this, "Sei sicuro di voler disinstallare la versione corrente?\nQuesta azione non può essere annullata.", "Disinstalla", MessageBoxButton.YesNo, MessageBoxImage.Warning);

        if (answer != MessageBoxResult.Yes) return;

        DirectoryInfo directoryInfo = new DirectoryInfo(Versioning.GetInstallFolder());
        if (directoryInfo.Exists)
        {
            // Only the contents are deleted, and the install folder itself is kept.
            foreach (var file in directoryInfo.GetFiles())
                File.Delete(file.FullName);

            foreach (var dir in directoryInfo.GetDirectories())
                Directory.Delete(dir.FullName, true);
        }

        RefreshInstallStatus();

    }

    #region BUTTONS & HEADER HANDLING

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        AnimateLogo();

        Info.Text = "Controllo installazione...";

        // The splash lasts at least one second because the time left until minEndTime is waited
        // out, clamped at zero. For example, a 300 ms fetch adds a 700 ms delay.
        DateTime minEndTime = DateTime.Now + TimeSpan.FromSeconds(1);

        await Versioning.GetOnlineVersionsAsync();

        await Task.Delay(Math.Max(0, (int)(minEndTime - DateTime.Now).TotalMilliseconds));

        AnimateLogo(true);
        AnimateIngress();

        InnerContainer.Visibility = Visibility.Visible;

        RefreshInstallStatus();


    }

    private void OnHeaderGrab(object sender, MouseButtonEventArgs e)
    {

        // Presses already handled by child controls, such as ButtonIcon, which marks its left
        // presses handled, do not start a drag.
        if (e.Handled) return;
        if (e.ChangedButton != MouseButton.Left) return;

        // A maximized window is restored first and moved toward the cursor so that the grab point
        // falls inside the restored window.
        if (WindowState == WindowState.Maximized)
        {
            WindowState = WindowState.Normal;

            Point pos = e.GetPosition(null);
            if (Left > pos.X) Left = pos.X - 30;
            if (Top >= pos.Y) Top = pos.Y - 30;
        }

        DragMove();
        e.Handled = true;
    }

    private void OnClose(object sender, MouseButtonEventArgs e)
    {
        Application.Current.Shutdown();
    }

    private void OnMinimize(object sender, MouseButtonEventArgs e)
    {
        WindowState = WindowState.Minimized;
    }

    private void InstallAnew(object sender, MouseButtonEventArgs e)
    {
        DownloadAsync();
    }

    private void Update(object sender, MouseButtonEventArgs e)
    {
        Update();
    }

    private void Launch(object sender, MouseButtonEventArgs e)
    {
        LaunchApp();
    }

    private void Uninstall(object sender, MouseButtonEventArgs e)
    {
        DeleteInstallation();
    }

    #endregion


}
