/*
 * Shows a sign-in dialog that either creates an account or logs in through Api. After the window
 * loads it fetches the region list and pings each region. regionList and pings fill in
 * asynchronously, and ServerLabel reads both, so the server label is refreshed as each piece
 * arrives. A successful login stores Result and closes the dialog with DialogResult true. Closing
 * the window cancels cts, which aborts pending API calls and pings.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Net.Sockets;
using System.Diagnostics;

namespace LorneTor;

public partial class LoginWindow : Window
{
    /// <summary>
    /// Assigned only on a successful login, just before DialogResult becomes true; on any other
    /// outcome it stays null despite the null! initializer.
    /// </summary>
    public LoginResult Result { get; private set; } = null!;
    private readonly LauncherConfig cfg;
    private readonly Api api;
    /// <summary>
    /// One token shared by every API call and the region load; cancelled from Closing.
    /// </summary>
    private readonly CancellationTokenSource cts = new();
    private bool registerMode;
    private RegionList? regionList;
    /// <summary>
    /// Maps a region key to its best connect time in milliseconds. Ping continuations write it
    /// concurrently, so every access takes the lock.
    /// </summary>
    private readonly Dictionary<string, long> pings = [];

    public LoginWindow(LauncherConfig cfg, Api api)
    {
        InitializeComponent();
        this.cfg = cfg;
        this.api = api;
        TxtLogin.Text = cfg.LastLogin;
        Footer.Text = "Modern Combat Versus Remaster";
        ApplyLanguage();
        // Focuses the password box when a saved login was prefilled, then starts the region load.
        Loaded += async (_, _) => { (TxtLogin.Text.Length > 0 ? (UIElement)TxtPass : TxtLogin).Focus(); await LoadRegions(); };
        Closing += (_, _) => cts.Cancel();
    }

    private void ApplyLanguage()
    {
        RootBorder.FlowDirection = Lang.Rtl ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        LblUser.Text = Lang.T("l_user");
        LblPass.Text = Lang.T("l_pass");
        LblPass2.Text = Lang.T("l_pass2");
        LblServer.Text = Lang.T("l_server");
        ServerText.Text = ServerLabel();
        ForgotBtn.Content = Lang.T("l_forgot");
        BackBtn.Content = Lang.T("l_back");
        SetRegisterMode(registerMode);
    }

    private void Drag(object s, MouseButtonEventArgs e) { if (e.ButtonState == MouseButtonState.Pressed) DragMove(); }
    private void Back_Click(object s, RoutedEventArgs e) => DialogResult = false;

    private void Forgot_Click(object s, RoutedEventArgs e)
    {
        // A blank PanelUrl falls back to BaseUrl + "/panel".
        var url = string.IsNullOrWhiteSpace(cfg.PanelUrl) ? cfg.BaseUrl + "/panel" : cfg.PanelUrl;
        try { Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); }
        catch (Exception ex) { ShowError(Lang.T("s_panel_fail", cfg.Scrub(ex.Message))); }
    }

    private async Task LoadRegions()
    {
        regionList = await api.GetRegions(cts.Token);
        // A null list leaves the label on cfg.DisplayName and makes Server_Click return early, so
        // no region can be picked.
        if (regionList == null) { ServerBox.Cursor = Cursors.Arrow; ServerText.Text = ServerLabel(); return; }

        cfg.AutoRegion = regionList.auto;
        // A saved region missing from the server's list is reset to "auto".
        if (cfg.Region != "auto" && !regionList.regions.Any(x => x.key == cfg.Region))
            cfg.Region = "auto";
        ServerText.Text = ServerLabel();

        // All regions are pinged in parallel and the label is refreshed once they all finish. A
        // failed ping returns -1 and is not stored, so that region shows no ms.
        await Task.WhenAll(regionList.regions.Select(async x =>
        {
            var ms = await Ping(x.host, x.port);
            if (ms >= 0) lock (pings) pings[x.key] = ms;
        }));
        ServerText.Text = ServerLabel();
    }

    /// <summary>
    /// Makes three TCP connect attempts, each capped at 3 seconds, and keeps the fastest. For
    /// example, 40 ms, a failure and 35 ms give 35; three failures give -1.
    /// </summary>
    private static async Task<long> Ping(string host, int port)
    {
        long best = -1;
        for (var i = 0; i < 3; i++)
        {
            try
            {
                using var c = new TcpClient();
                using var t = new CancellationTokenSource(TimeSpan.FromSeconds(3));
                var sw = Stopwatch.StartNew();
                await c.ConnectAsync(host, port, t.Token);
                sw.Stop();
                best = best < 0 ? sw.ElapsedMilliseconds : Math.Min(best, sw.ElapsedMilliseconds);
            }
            catch { }
        }
        return best;
    }

    private string PingText(string? key)
    {
        if (key == null) return "";
        // Returns an empty suffix when no ping was recorded for the key.
        lock (pings) return pings.TryGetValue(key, out var ms) ? $"  ·  {ms} ms" : "";
    }

    private string ServerLabel()
    {
        if (regionList == null) return cfg.DisplayName;
        // Any region other than "auto" is an explicit choice.
        if (cfg.Region != "auto")
            return LauncherConfig.RegionLabel(cfg.Region,
                regionList.regions.FirstOrDefault(x => x.key == cfg.Region)?.name) + PingText(cfg.Region);
        // In auto mode the server-suggested region, if any, appears in brackets with its ping.
        return regionList.auto != null
            ? $"{Lang.T("c_region_auto")} ({LauncherConfig.RegionLabel(regionList.auto)}){PingText(regionList.auto)}"
            : Lang.T("c_region_auto");
    }

    private void Server_Click(object s, MouseButtonEventArgs e)
    {
        if (regionList == null) return;
        RegionMenu.Items.Clear();
        // Each item writes the chosen key to cfg and saves it immediately, before any login.
        void Add(string key, string text)
        {
            var it = new MenuItem { Header = text, IsCheckable = true,
                IsChecked = cfg.Region == key,
                Style = (Style)FindResource("DarkMenuItem") };
            it.Click += (_, _) => { cfg.Region = key; cfg.Save(); ServerText.Text = ServerLabel(); };
            RegionMenu.Items.Add(it);
        }
        var auto = regionList.auto;
        Add("auto", auto == null ? Lang.T("c_region_auto") :
            $"{Lang.T("c_region_auto")} ({LauncherConfig.RegionLabel(auto)}){PingText(auto)}");
        // Only healthy regions are offered, although ServerLabel can still show a saved region
        // that is not healthy.
        foreach (var x in regionList.regions.Where(x => x.healthy))
            Add(x.key, LauncherConfig.RegionLabel(x.key, x.name) + PingText(x.key));
        RegionMenu.PlacementTarget = ServerBox;
        RegionMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
        RegionMenu.MinWidth = ServerBox.ActualWidth;
        RegionMenu.IsOpen = true;
    }

    private void Toggle_Click(object s, RoutedEventArgs e) => SetRegisterMode(!registerMode);

    private void SetRegisterMode(bool on)
    {
        registerMode = on;
        RepeatPanel.Visibility = on ? Visibility.Visible : Visibility.Collapsed;
        ForgotBtn.Visibility = on ? Visibility.Collapsed : Visibility.Visible;
        EnterBtn.Content = on ? Lang.T("l_create_btn") : Lang.T("l_enter");
        ToggleBtn.Content = on ? Lang.T("l_have") : Lang.T("l_create");
        TitleText.Text = on ? Lang.T("l_register_title") : Lang.T("l_title");
        // Switching modes clears any leftover message.
        Msg.Text = "";
    }

    private void ShowError(string text)
    {
        Msg.Foreground = (Brush)FindResource("ErrorBrush");
        Msg.Text = text;
    }

    private async void Enter_Click(object s, RoutedEventArgs e)
    {
        var login = TxtLogin.Text.Trim();
        var pass = TxtPass.Password;
        // The login is trimmed before this check; the password is used exactly as typed.
        if (login.Length == 0 || pass.Length == 0)
        {
            ShowError(Lang.T("l_fill"));
            return;
        }
        if (registerMode && pass != TxtPass2.Password)
        {
            ShowError(Lang.T("l_mismatch"));
            return;
        }

        // Disabled to block double submits; the finally block re-enables it on every path.
        EnterBtn.IsEnabled = false;
        Msg.Text = "";
        try
        {
            if (registerMode)
            {
                await api.Register(login, pass, cts.Token);
                // After registering, the dialog returns to login mode and keeps the login text, so
                // the user must press enter again to sign in.
                SetRegisterMode(false);
                TxtPass.Clear();
                Msg.Foreground = (Brush)FindResource("OkBrush");
                Msg.Text = Lang.T("l_created");
                return;
            }

            var result = await api.Login(login, pass, cts.Token);
            // The region is sent only when the list loaded.
            if (regionList != null)
                await api.SetRegion(cfg.Region, cts.Token);
            cfg.LastLogin = login;
            cfg.Save();
            Result = result;
            DialogResult = true;
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) { ShowError(cfg.Scrub(ex.Message)); }
        finally { EnterBtn.IsEnabled = true; }
    }
}
