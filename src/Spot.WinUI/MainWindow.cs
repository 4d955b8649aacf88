/*
 * Builds a single window in code and drives streamed queries from it. Prepare registers the global
 * hotkey against this window's handle with Toggle as the action, and shows the window with a
 * message when the spec is malformed or the key is taken. Pressing Enter opens a new SpotdClient
 * and streams the reply. Each text event re-renders the whole reply so far. An approval event
 * becomes buttons that post the chosen option back through the same client. _message is shared by
 * hotkey problems, approval titles, daemon errors and connection failures, so the latest of these
 * replaces the one before.
 */
using System.Diagnostics;
using System.Text;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Spot.Client;

namespace Spot.WinUI;

/// <summary>
/// Spot's one window, built in code: a query box, the rendered reply, the options of a
/// pending approval and a settings button. The global hotkey shows and hides it.
/// </summary>
public sealed class MainWindow : Window
{
    private readonly TextBox _query = new() { PlaceholderText = "Ask Spot" };
    private readonly RichTextBlock _reply = new() { IsTextSelectionEnabled = true };
    private readonly StackPanel _approval = new() { Orientation = Orientation.Horizontal, Spacing = 8 };
    private readonly TextBlock _message = new() { TextWrapping = TextWrapping.Wrap };
    /// <summary>
    /// Stays null until Prepare runs, and also stays null when the HotKey constructor throws
    /// FormatException, since the assignment never completes.
    /// </summary>
    private HotKey? _hotKey;

    public MainWindow()
    {
        Title = "Spot";
        Button settings = new() { Content = "Settings" };
        // UseShellExecute must be true for a URL to open in the default browser; without it
        // Process.Start treats the string as a program to run.
        settings.Click += (_, _) => Process.Start(new ProcessStartInfo(SpotConfig.SettingsUrl()) { UseShellExecute = true });
        _query.KeyDown += OnQueryKeyDown;
        // The settings button sits in the Auto-width second column, so the query box takes the
        // remaining width in the first.
        Grid.SetColumn(settings, 1);
        Grid top = new() { ColumnSpacing = 8, Children = { _query, settings } };
        top.ColumnDefinitions.Add(new ColumnDefinition());
        top.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        Content = new StackPanel
        {
            Padding = new Thickness(12),
            Spacing = 8,
            Children = { top, _message, _approval, new ScrollViewer { Content = _reply, MaxHeight = 480 } },
        };
    }

    /// <summary>
    /// Registers the configured hotkey on this window. If it cannot be had, the window shows
    /// itself with the reason, so Spot stays reachable.
    /// </summary>
    public void Prepare()
    {
        string spec = SpotConfig.Hotkey();
        try
        {
            // The handle is only valid once the window exists, so Prepare must run after
            // construction; Toggle is what HotKey is given to run when the key fires.
            _hotKey = new HotKey(WinRT.Interop.WindowNative.GetWindowHandle(this), spec, Toggle);
            if (!_hotKey.Registered)
            {
                Show($"The hotkey {spec} could not be registered: another program may hold it.");
            }
        }
        catch (FormatException e)
        {
            Show(e.Message);
        }
    }

    private void Show(string message)
    {
        _message.Text = message;
        Activate();
    }

    /// <summary>
    /// Hides a visible window; otherwise shows it, brings it forward and focuses the query box so
    /// typing goes straight in.
    /// </summary>
    private void Toggle()
    {
        if (AppWindow.IsVisible)
        {
            AppWindow.Hide();
            return;
        }
        AppWindow.Show();
        Activate();
        _query.Focus(FocusState.Programmatic);
    }

    private async void OnQueryKeyDown(object sender, KeyRoutedEventArgs e)
    {
        // Only Enter with non-blank text starts a query; marking it handled keeps the Enter from
        // also reaching the TextBox.
        if (e.Key != Windows.System.VirtualKey.Enter || string.IsNullOrWhiteSpace(_query.Text))
        {
            return;
        }
        e.Handled = true;
        _message.Text = "";
        StringBuilder reply = new();
        // Rendering the empty builder clears the previous reply before the new stream starts.
        Render(reply.ToString());
        try
        {
            using SpotdClient client = SpotdClient.FromSpotDir();
            // The client lives only until the stream ends, which is also how long the approval
            // buttons that use it stay on screen, since they are cleared after the loop.
            await foreach (SpotEvent ev in client.QueryAsync(new SpotQuery(_query.Text)))
            {
                switch (ev.Type)
                {
                    case "text":
                        // The whole reply is reparsed on every chunk, so a marker split across
                        // chunks, such as "**bo" then "ld**", first shows literally and then as
                        // bold once closed.
                        Render(reply.Append(ev.Text).ToString());
                        break;
                    case "approval":
                        ShowApproval(client, ev);
                        break;
                    case "error":
                        _message.Text = ev.Reason;
                        break;
                }
            }
        }
        catch (Exception ex) when (ex is HttpRequestException or IOException)
        {
            _message.Text = ex.Message;
        }
        // Runs after a normal end and after a caught failure alike, removing any buttons from an
        // approval that was never answered.
        _approval.Children.Clear();
    }

    /// <summary>One button per option; the query waits until one is pressed.</summary>
    private void ShowApproval(SpotdClient client, SpotEvent ev)
    {
        _message.Text = ev.Title;
        foreach (string option in ev.Options ?? [])
        {
            Button button = new() { Content = option };
            // Each button captures its own option, since the foreach variable is fresh per
            // iteration; clearing all buttons first means the first press removes the others from
            // view.
            button.Click += async (_, _) =>
            {
                _approval.Children.Clear();
                await client.ResolveApprovalAsync(ev.Id!, option);
            };
            _approval.Children.Add(button);
        }
    }

    /// <summary>
    /// Rebuilds the RichTextBlock from scratch. A bullet's left margin is 16 per level plus one:
    /// Indent 0 gives 16 and Indent 2 gives 48. Other blocks start at 0, and every paragraph has 4
    /// below it.
    /// </summary>
    private void Render(string markdown)
    {
        _reply.Blocks.Clear();
        foreach (MdBlock block in Markdown.Parse(markdown))
        {
            Paragraph p = new() { Margin = new Thickness(block.Kind == MdBlockKind.Bullet ? 16 * (block.Indent + 1) : 0, 0, 0, 4) };
            if (block.Kind == MdBlockKind.Heading)
            {
                p.FontSize = 20;
                p.FontWeight = FontWeights.SemiBold;
            }
            else if (block.Kind == MdBlockKind.Bullet)
            {
                p.Inlines.Add(new Run { Text = "• " });
            }
            foreach (MdRun run in block.Runs)
            {
                Run r = new() { Text = run.Text };
                if (run.Style == MdStyle.Bold)
                {
                    r.FontWeight = FontWeights.Bold;
                }
                else if (run.Style == MdStyle.Code)
                {
                    r.FontFamily = new FontFamily("Consolas");
                }
                p.Inlines.Add(r);
            }
            _reply.Blocks.Add(p);
        }
    }
}
