/*
 * A game launcher's main window. Once loaded, it plays an embedded background video and runs an
 * update check. That check fetches a manifest and marks the server online. It then starts latency
 * and region lookups without awaiting them, may replace the launcher and restart, and finally
 * verifies or downloads game files while reporting progress. One primary button changes meaning
 * with State: it cancels while Working, retries when Failed and plays when Ready. Titles, status
 * and log entries are stored as text functions, so ApplyLanguage can re-evaluate them whenever the
 * language changes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace LorneTor;

public partial class MainWindow : Window
{
    /// <summary>
    /// A cancelled run also ends in Failed, so the button then offers a retry rather than play.
    /// </summary>
    private enum State { Working, Ready, Failed }

    // one agent image is shown at random each launch
    private static readonly string[] Agents =
        { "knox", "kan", "ronen", "juke", "tower", "ghost" };

    /// <summary>
    /// Loaded once at construction; the language and region menus change this same instance and
    /// Save it.
    /// </summary>
    private readonly LauncherConfig cfg = LauncherConfig.Load();
    private readonly Api api;
    private readonly Updater updater;
    /// <summary>
    /// A new source is made for each CheckUpdates run; Primary_Click cancels it while Working, and
    /// closing the window cancels it too.
    /// </summary>
    private CancellationTokenSource? cts;
    private State state;
    /// <summary>
    /// Reset at the start of each update run and set true only after a run succeeds; Play returns
    /// at once while it is false.
    /// </summary>
    private bool updated;
    /// <summary>
    /// Last progress value, kept within 0..1 so the bar can be redrawn from it when the track is
    /// resized.
    /// </summary>
    private double fraction;
    private string version = "-";
    private bool? online;           // null until the first check lands
    private RegionList? regionList;
    /// <summary>
    /// Title and status are held as functions rather than strings, so a language switch re-runs
    /// them and they appear in the new language.
    /// </summary>
    private Func<string> titleFn = () => Lang.T("t_verifying");
    private Func<string> statusFn = () => Lang.T("s_checking");
    /// <summary>
    /// Each log entry keeps its time and a text function, so RenderLog can re-translate the whole
    /// log after a language change.
    /// </summary>
    private readonly List<(DateTime At, Func<string> Text)> logs = new();
    private string currentTag = "Home";
    /// <summary>
    /// Shared by every MeasurePing call; each ping request gives up after 5 seconds.
    /// </summary>
    private static readonly HttpClient pingHttp =
        new() { Timeout = TimeSpan.FromSeconds(5) };

    public MainWindow()
    {
        InitializeComponent();
        api = new Api(cfg.BaseUrl);
        // KeepLocal falls back to a new empty instance when the config has none.
        updater = new Updater(cfg.BaseUrl, LauncherConfig.GameDir) { KeepLocal = cfg.KeepLocal ?? new() };
        ConnServer.Text = Lang.T("c_global_server");
        ConnRegion.Text = cfg.RegionDisplay;
        InfoText.Text = cfg.RegionDisplay;
        Updater.CleanupOldLauncher();

        // The language is set before ApplyLanguage is subscribed to Lang.Changed, so the explicit
        // ApplyLanguage call below is what renders the first texts.
        Lang.Set(Lang.Detect(cfg.Language));
        Lang.Changed += ApplyLanguage;
        BuildLangMenu();
        Log(() => Lang.T("g_started", Lang.AppVersion));
        ApplyLanguage();

        // Random.Shared.Next(6) returns 0 to 5; for example, 2 loads ronen.png from the
        // application's Assets/Agents resources.
        AgentImage.Source = new BitmapImage(new Uri(
            $"pack://application:,,,/Assets/Agents/{Agents[Random.Shared.Next(Agents.Length)]}.png"));

        // Animations, the video and the first update check start only after the window has loaded.
        Loaded += async (_, _) =>
        {
            ((System.Windows.Media.Animation.Storyboard)FindResource("FloatAnim")).Begin(this, true);
            ((System.Windows.Media.Animation.Storyboard)FindResource("ShineAnim")).Begin(this, true);
            StartVideo();
            await CheckUpdates();
        };
        // Unsubscribing from the static Lang.Changed event stops the closed window from being
        // updated through it.
        Closing += (_, _) => { cts?.Cancel(); Lang.Changed -= ApplyLanguage; };
    }

    /// <summary>
    /// The embedded video is copied to a file under local application data so it can be given as a
    /// file Uri source. Any failure is swallowed, and the window then has no video.
    /// </summary>
    private void StartVideo()
    {
        try
        {
            const string res = "LorneTor.bg.mp4";
            string dir = System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LorneTor");
            string path = System.IO.Path.Combine(dir, "bg.mp4");
            using var stream = typeof(MainWindow).Assembly.GetManifestResourceStream(res);
            // With no embedded resource the method ends and no video is shown.
            if (stream == null) return;
            // rewrite only when the embedded copy differs (size check)
            if (!System.IO.File.Exists(path) ||
                new System.IO.FileInfo(path).Length != stream.Length)
            {
                System.IO.Directory.CreateDirectory(dir);
                using var f = System.IO.File.Create(path);
                stream.CopyTo(f);
            }
            BgVideo.Source = new Uri(path);
            // Once the media opens, the video fades from transparent to opaque over 1.2 seconds.
            BgVideo.MediaOpened += (_, _) =>
                BgVideo.BeginAnimation(OpacityProperty,
                    new System.Windows.Media.Animation.DoubleAnimation(0, 1, TimeSpan.FromSeconds(1.2)));
            BgVideo.Play();
        }
        catch { }
    }

    private void BgVideo_Ended(object s, RoutedEventArgs e)
    {
        // Rewinding and playing again makes the video loop.
        BgVideo.Position = TimeSpan.Zero;
        BgVideo.Play();
    }

    private void BgVideo_Failed(object s, ExceptionRoutedEventArgs e)
        => BgVideo.Visibility = Visibility.Collapsed;

    private void DragWindow(object s, MouseButtonEventArgs e)
    {
        // DragMove is called only while the button is pressed.
        if (e.ButtonState == MouseButtonState.Pressed) DragMove();
    }

    private void Minimize_Click(object s, RoutedEventArgs e) => WindowState = WindowState.Minimized;
    private void Close_Click(object s, RoutedEventArgs e) => Close();

    /// <summary>
    /// Exactly one page is visible when the tag is Home, Updates or Conn. currentTag is stored so
    /// ApplyLanguage can translate the page title again later.
    /// </summary>
    private void Nav_Checked(object s, RoutedEventArgs e)
    {
        if (PageHome == null) return; // fires during InitializeComponent, before pages exist
        string tag = (string)((RadioButton)s).Tag;
        PageHome.Visibility = tag == "Home" ? Visibility.Visible : Visibility.Collapsed;
        PageUpdates.Visibility = tag == "Updates" ? Visibility.Visible : Visibility.Collapsed;
        PageConn.Visibility = tag == "Conn" ? Visibility.Visible : Visibility.Collapsed;
        currentTag = tag;
        PageTitle.Text = TitleFor(tag);
    }

    /// <summary>
    /// A resized track makes the fill width be recomputed from the stored fraction.
    /// </summary>
    private void Track_SizeChanged(object s, SizeChangedEventArgs e) => ApplyProgress();

    private void SetProgress(double f)
    {
        // Out-of-range values are clamped; for example, 1.3 becomes 1.0 and -0.2 becomes 0.
        fraction = Math.Clamp(f, 0.0, 1.0);
        ApplyProgress();
    }

    private void ApplyProgress()
    {
        // Fill width is track width times fraction. A 400-pixel track at 0.375 gives 150 pixels,
        // and 37.5 rounds to the label 38%.
        Fill.Width = Math.Max(0, Track.ActualWidth * fraction);
        Pct.Text = $"{(int)Math.Round(fraction * 100)}%";
    }

    private void Log(Func<string> text)
    {
        logs.Add((DateTime.Now, text));
        RenderLog();
    }

    private void RenderLog()
    {
        // The whole log is rebuilt on each call and every text function runs anew; an entry logged
        // at 14:05:09 renders as "[14:05:09] text".
        LogText.Text = string.Concat(logs.Select(l => $"[{l.At:HH:mm:ss}] {l.Text()}\n"));
    }

    /// <summary>
    /// The online flag is stored for ApplyLanguage, and the nav item and state label turn green or
    /// red. On success the detail is the manifest version, which is both shown and kept. Offline
    /// shows "-" but leaves the version field as it was.
    /// </summary>
    private void SetConn(bool isOnline, string detail)
    {
        online = isOnline;
        NavConn.Foreground = new System.Windows.Media.SolidColorBrush(isOnline
            ? System.Windows.Media.Color.FromRgb(0x4A, 0xDE, 0x80)
            : System.Windows.Media.Color.FromRgb(0xFF, 0x6B, 0x6B));
        ConnState.Foreground = NavConn.Foreground;
        ConnState.Text = Lang.T(isOnline ? "c_online" : "c_offline");
        if (isOnline)
        {
            version = detail;
            ConnVersion.Text = detail;
        }
        else
        {
            ConnVersion.Text = "-";
        }
    }

    /// <summary>
    /// Any tag other than Updates or Conn maps to the Home title.
    /// </summary>
    private string TitleFor(string tag) => Lang.T(tag switch
    {
        "Updates" => "nav_updates",
        "Conn" => "nav_conn",
        _ => "nav_home",
    });

    private void SetTitle(string key)
    {
        titleFn = () => Lang.T(key);
        ProgressTitle.Text = titleFn();
    }

    /// <summary>
    /// Each status call also resets the colour, so an error colour lasts only until the next
    /// non-error status.
    /// </summary>
    private void SetStatus(Func<string> text, bool error = false)
    {
        statusFn = text;
        StatusText.Text = text();
        StatusText.Foreground = (System.Windows.Media.Brush)FindResource(
            error ? "ErrorBrush" : "MutedBrush");
    }

    /// <summary>
    /// Re-renders every localized text from the current language, including the stored title,
    /// status and log functions, and mirrors the layout for right-to-left languages.
    /// </summary>
    private void ApplyLanguage()
    {
        RootBorder.FlowDirection = Lang.Rtl ? System.Windows.FlowDirection.RightToLeft : System.Windows.FlowDirection.LeftToRight;
        NavHome.Content = Lang.T("nav_home");
        NavUpdates.Content = Lang.T("nav_updates");
        NavConnText.Text = Lang.T("nav_conn");
        TaglineText.Text = Lang.T("tagline");
        BetaText.Text = Lang.T("beta");
        PageTitle.Text = TitleFor(currentTag);
        LblServer.Text = Lang.T("c_server");
        LblRegion.Text = Lang.T("c_region");
        LblState.Text = Lang.T("c_state");
        LblLatency.Text = Lang.T("c_latency");
        LblVersion.Text = Lang.T("c_version");
        ConnServer.Text = Lang.T("c_global_server");
        ConnRegion.Text = cfg.RegionDisplay;
        InfoText.Text = cfg.RegionDisplay;
        VersionText.Text = Lang.T("version_label", Lang.AppVersion);
        ConnState.Text = online == null ? Lang.T("c_checking")
            : Lang.T(online.Value ? "c_online" : "c_offline");
        ProgressTitle.Text = titleFn();
        StatusText.Text = statusFn();
        PanelBtn.Content = Ui.Block(Lang.T("btn_panel"));
        ApplyPrimaryButton();
        LangBtn.Content = $"🌐  {Lang.All[Lang.Index].Name}";
        LangMenu.FlowDirection = System.Windows.FlowDirection.LeftToRight;   // keep menu alignment stable
        // Only the item whose Tag index equals the current language index stays checked.
        foreach (var o in LangMenu.Items.Cast<MenuItem>())
            o.IsChecked = (int)o.Tag == Lang.Index;
        RenderLog();
    }

    /// <summary>
    /// One item per language, with its index as the Tag. A click saves the language code to the
    /// config, then calls Lang.Set; check marks are updated in ApplyLanguage, not here.
    /// </summary>
    private void BuildLangMenu()
    {
        for (int i = 0; i < Lang.All.Length; i++)
        {
            var item = new MenuItem
            {
                Tag = i,
                Header = Lang.All[i].Name,
                Style = (Style)FindResource("DarkMenuItem"),
            };
            item.Click += (s, _) =>
            {
                int choice = (int)((MenuItem)s).Tag;
                cfg.Language = Lang.All[choice].Code;
                cfg.Save();
                Lang.Set(choice);
            };
            LangMenu.Items.Add(item);
        }
    }

    private void Lang_Click(object s, RoutedEventArgs e)
    {
        // The menu opens above the button and is at least as wide as it.
        LangMenu.PlacementTarget = LangBtn;
        LangMenu.Placement = PlacementMode.Top;
        LangMenu.MinWidth = LangBtn.ActualWidth;
        LangMenu.IsOpen = true;
    }

    private void Region_Click(object s, RoutedEventArgs e)
    {
        // Nothing opens until LoadRegionName has stored a region list.
        if (regionList == null) return;
        RegionMenu.Items.Clear(); // this menu is rebuilt each open, not created once at
                                  // startup (BuildLangMenu plays this role for Lang menu)
        var auto = regionList.auto;
        // Auto comes first; when the server names an automatic region, that region's label is
        // appended in parentheses.
        string autoText = auto == null ? Lang.T("c_region_auto")
            : Lang.T("c_region_auto") + " (" + LauncherConfig.RegionLabel(auto, null) + ")";
        AddRegionItem("auto", autoText);
        // Only healthy regions are offered.
        foreach (var r in regionList.regions.Where(r => r.healthy))
            AddRegionItem(r.key, LauncherConfig.RegionLabel(r.key, r.name));
        RegionMenu.PlacementTarget = RegionBox;
        RegionMenu.Placement = PlacementMode.Bottom;
        RegionMenu.MinWidth = RegionBox.ActualWidth;
        RegionMenu.IsOpen = true;
    }

    private void AddRegionItem(string key, string text)
    {
        // An item is checked when its key equals the saved region, with "auto" standing for Auto.
        // Since the menu is rebuilt on each open, checks always come from cfg.Region.
        var item = new MenuItem
        {
            Header = text,
            IsCheckable = true,
            IsChecked = cfg.Region == key,
            Style = (Style)FindResource("DarkMenuItem"),
        };
        item.Click += (_, _) =>
        {
            // Choosing a region saves it and refreshes both region labels right away.
            cfg.Region = key;
            cfg.Save();
            ConnRegion.Text = cfg.RegionDisplay;
            InfoText.Text = cfg.RegionDisplay;
        };
        RegionMenu.Items.Add(item);
    }

    /// <summary>
    /// Three sequential GET requests to the base URL are each timed until the headers arrive, and
    /// the fastest is shown; for example, 84, 61 and 70 ms display "61 ms". If any request fails,
    /// "-" is shown instead of a partial result.
    /// </summary>
    private async Task MeasurePing()
    {
        try
        {
            long best = long.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                var sw = Stopwatch.StartNew();
                using var r = await pingHttp.GetAsync(cfg.BaseUrl + "/",
                    HttpCompletionOption.ResponseHeadersRead);
                sw.Stop();
                best = Math.Min(best, sw.ElapsedMilliseconds);
            }
            ConnPing.Text = $"{best} ms";
        }
        catch { ConnPing.Text = "-"; }
    }

    private async Task LoadRegionName()
    {
        var list = await api.GetRegions(CancellationToken.None);
        // A null list leaves the current region data and labels untouched.
        if (list == null) return;
        regionList = list;
        // The list is kept for Region_Click, and the server's auto region is copied into the
        // config so RegionDisplay can use it.
        cfg.AutoRegion = list.auto;
        // a saved region that is no longer offered falls back to Auto
        if (cfg.Region != "auto" && !list.regions.Any(r => r.key == cfg.Region))
            cfg.Region = "auto";
        ConnRegion.Text = cfg.RegionDisplay;
        InfoText.Text = cfg.RegionDisplay;
    }

    private void SetState(State s)
    {
        state = s;
        // Only Ready gets the PlayButton style and the pulse animation; the other states stop the
        // pulse and hide it.
        PrimaryBtn.Style = (Style)FindResource(s == State.Ready ? "PlayButton" : "DarkButton");
        ApplyPrimaryButton();
        var pulse = (System.Windows.Media.Animation.Storyboard)FindResource("PulseAnim");
        if (s == State.Ready) { PlayPulse.Visibility = Visibility.Visible; pulse.Begin(this, true); }
        else { pulse.Stop(this); PlayPulse.Visibility = Visibility.Collapsed; }
    }

    private void ApplyPrimaryButton()
    {
        PrimaryBtn.Content = Ui.Block(Lang.T(state switch
        {
            State.Working => "btn_cancel",
            State.Ready => "btn_play",
            _ => "btn_retry",
        }));
    }

    private async void Primary_Click(object s, RoutedEventArgs e)
    {
        switch (state)
        {
            case State.Working: cts?.Cancel(); break;
            case State.Failed: await CheckUpdates(); break;
            case State.Ready: Play(); break;
        }
    }

    private void Panel_Click(object s, RoutedEventArgs e)
    {
        // A blank PanelUrl falls back to the base URL plus "/panel". Shell execution opens the URL
        // with the system's default handler.
        string url = string.IsNullOrWhiteSpace(cfg.PanelUrl)
            ? cfg.BaseUrl + "/panel" : cfg.PanelUrl;
        try { Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); }
        catch (Exception ex)
        {
            // The error message passes through cfg.Scrub before it is shown.
            string detail = cfg.Scrub(ex.Message);
            SetStatus(() => Lang.T("s_panel_fail", detail), true);
        }
    }

    private async Task CheckUpdates()
    {
        // The previous source is disposed and a new one made, so each run cancels through its own
        // token.
        cts?.Dispose();
        cts = new CancellationTokenSource();
        var ct = cts.Token;
        updated = false;

        SetState(State.Working);
        SetProgress(0);
        SetTitle("t_verifying");
        SetStatus(() => Lang.T("s_searching"));
        try
        {
            var m = await updater.GetManifest(ct);
            SetConn(true, m.version);
            // Latency and region lookups run without being awaited, so the update continues
            // alongside them.
            _ = MeasurePing();
            _ = LoadRegionName();   // best-effort; not a reason to block checking for updates
            SetTitle("t_launcher");

            // replace the launcher exe first so a new release can bring a newer launcher
            if (await updater.UpdateSelf(m, ct))
            {
                Log(() => Lang.T("g_selfupdated"));
                // A new instance of this executable starts in the game directory, and this one
                // shuts down. The return stops the game update from running in the exiting
                // instance.
                Process.Start(new ProcessStartInfo(Environment.ProcessPath!)
                { UseShellExecute = false, WorkingDirectory = LauncherConfig.GameDir });
                Application.Current.Shutdown();
                return;
            }

            // Progress<T> posts reports through the context captured here, so the handler can
            // update controls. The status message is shown as given, without translation.
            var progress = new Progress<UpdateProgress>(p =>
            {
                statusFn = () => p.Message;
                StatusText.Text = p.Message;
                SetTitle(p.Downloading ? "t_updating" : "t_verifying");
                SetProgress(p.Fraction);
            });
            int changed = await updater.Run(m, progress, ct);
            SetProgress(1);
            SetTitle("t_done");
            // changed is the number reported by Run; zero shows the up-to-date text, otherwise the
            // count is included.
            SetStatus(() => changed == 0
                ? Lang.T("s_uptodate")   // nothing changed this run
                : Lang.T("s_updated", changed));
            Log(() => changed == 0 ? Lang.T("g_verified", m.version)
                : Lang.T("g_downloaded", changed, m.version));
            updated = true;
            SetState(State.Ready);
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            // Only reached when this run's own token was cancelled; other cancellations fall to
            // the general handler below.
            SetTitle("t_cancelled");
            SetStatus(() => Lang.T("s_cancelled"));
            Log(() => Lang.T("g_cancelled"));
            SetState(State.Failed);
        }
        catch (Exception ex)
        {
            SetTitle("t_failed");
            string detail = cfg.Scrub(ex.Message);
            // HTTP and socket errors count as network failures, and so does a
            // TaskCanceledException without a user cancel, such as an HttpClient timeout. These
            // mark the server offline and show the no-server text; other errors show the scrubbed
            // message.
            bool net = ex is HttpRequestException or SocketException
                     || (ex is TaskCanceledException && !ct.IsCancellationRequested);
            if (net) SetConn(false, "");
            SetStatus(() => net ? Lang.T("s_noserver") : detail, error: true);
            Log(() => Lang.T("g_failed", detail));
            SetState(State.Failed);
        }
    }

    private async void Play()
    {
        // Nothing happens until an update run has succeeded, and a running game is refused with an
        // error status.
        if (!updated) return;

        if (GameStarter.IsRunning(cfg))
        {
            SetStatus(() => Lang.T("s_running"), true);
            return;
        }

        var login = new LoginWindow(cfg, api) { Owner = this };
        // The login dialog must both return true and produce a result; otherwise play is abandoned
        // quietly.
        if (login.ShowDialog() != true || login.Result == null) return;

        try
        {
            // The button stays disabled while the game starts. The window closes on success, and
            // the button is re-enabled on failure so the user can try again.
            PrimaryBtn.IsEnabled = false;
            SetStatus(() => Lang.T("s_opening"));
            GameStarter.ApplyGameLanguage();
            await GameStarter.StartAsync(cfg, login.Result);
            Close();
        }
        catch (Exception ex)
        {
            PrimaryBtn.IsEnabled = true;
            string detail = cfg.Scrub(ex.Message);
            SetStatus(() => Lang.T("s_start_fail", detail), true);
        }
    }
}
