// Stands in for the phone's touch screen and scanner trigger: a text screen driven by one command a
// line (show, type, tap, select, tab, back, go, scan, answer, wait, quit), used by stubs/AndroidHost and tests.
using System.Collections;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Input;
using Microsoft.Maui.Controls.Internals;
using Switch = Microsoft.Maui.Controls.Switch;

namespace Android;

public sealed class Screen
{
    readonly TextWriter output;
    readonly StringBuilder transcript = new();
    StringBuilder current;
    readonly object gate = new();
    static readonly UiLoop Ui = UiLoop.Main;
    static readonly ConditionalWeakTable<Element, string> FieldNames = new();
    readonly Dictionary<object, (Element list, object source, View view)> rows = new(ReferenceEqualityComparer.Instance);

    /// <summary>How the next alerts are answered (command "answer yes|no").</summary>
    public bool AnswerYes { get; set; } = true;
    /// <summary>Longest wait for a command's work; and the quiet time that counts as idle.</summary>
    public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(15);
    public TimeSpan Quiet { get; set; } = TimeSpan.FromMilliseconds(250);
    public bool Quit { get; private set; }
    /// <summary>Everything printed so far (the start included).</summary>
    public string Transcript { get { lock (gate) return transcript.ToString(); } }

    internal Screen(TextWriter output)
    {
        this.output = output;
        Launcher.Screen = this;
        Phone.Print = Print;
        UiLoop.Unhandled = e => { Print($"UNHANDLED {e.GetType().Name}: {e.Message}"); Console.Error.WriteLine(e); };
        if (!toastHooked && FindType("CommunityToolkit.Maui.Alerts.Toast", "CommunityToolkit.Maui")?.GetEvent("Shown") is { } toast)
        {
            toast.AddEventHandler(null, (Action<string>)(t => Launcher.Screen?.Print("TOAST " + t)));
            toastHooked = true;
        }
    }
    static bool toastHooked;

    public void Print(string line)
    {
        lock (gate) { current?.AppendLine(line); transcript.AppendLine(line); output.WriteLine(line); output.Flush(); }
    }

    /// <summary>
    /// An alert is answered at once from AnswerYes, where the phone waits for a button press; an
    /// alert with no accept button gives false whatever AnswerYes holds.
    /// </summary>
    internal bool Alert(AlertArguments a)
    {
        Print($"ALERT {a.Title}: {a.Message} [{string.Join("/", new[] { a.Accept, a.Cancel }.Where(b => b != null))}]");
        return a.Accept != null && AnswerYes;
    }

    /// <summary>Runs one command line and returns what it printed, once the work it started has finished.</summary>
    public Task<string> Run(string line)
    {
        line = line.Trim();
        var sp = line.IndexOf(' ');
        var (cmd, arg) = sp < 0 ? (line, "") : (line[..sp], line[(sp + 1)..].Trim());
        return cmd == "" || cmd.StartsWith('#') ? Task.FromResult("") : Do(() => Act(cmd.ToLowerInvariant(), arg));
    }

    internal async Task<string> Do(Func<Task> act)
    {
        var sb = new StringBuilder();
        lock (gate) current = sb;
        try
        {
            var (task, baseline, popups) = await Ui.InvokeAsync(() =>
            {
                var (b, p) = (Ui.AsyncOps, Popups());
                try { return (act(), b, p); }
                catch (Exception e) { Print($"ERROR {e.GetType().Name}: {e.Message}"); return (null, b, p); }
            });
            await Settle(task, baseline, popups);
        }
        finally { lock (gate) current = null; }
        return sb.ToString();
    }

    /// <summary>Waits until the UI loop is idle, no HTTP call is in flight, the command's task and the async void
    /// handlers it started have finished (or a new popup waits for the user), within Timeout.</summary>
    async Task Settle(Task task, int baseline, List<Element> popupsBefore)
    {
        var watch = Stopwatch.StartNew();
        while (true)
        {
            await Task.Delay(20);
            if (watch.Elapsed > Timeout) { Print($"(still busy after {Timeout.TotalSeconds:0}s)"); return; }
            baseline = Math.Min(baseline, Ui.AsyncOps);
            if (Ui.Pending > 0 || HttpWatch.InFlight > 0 || Ui.SinceActivity < Quiet) continue;
            var (changed, popups) = await Ui.InvokeAsync(() => (Ensure(), Popups()));
            if (changed) continue;
            bool working = Ui.AsyncOps > baseline || task is { IsCompleted: false };
            if (working && !popups.Except(popupsBefore).Any()) continue;
            if (task is { IsFaulted: true }) Print("ERROR " + task.Exception.GetBaseException().Message);
            return;
        }
    }

    // ---- what the phone shows ----

    /// <summary>A type of another stand-in library (toolkit, Syncfusion, Honeywell), found by name: no compile-time reference.</summary>
    static Type FindType(string name, string assembly = null)
    {
        if (Types.TryGetValue(name, out var found)) return found;
        try { if (assembly != null) Assembly.Load(assembly); } catch (IOException) { }
        found = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null);
        return found == null ? null : Types[name] = found;
    }
    static readonly System.Collections.Concurrent.ConcurrentDictionary<string, Type> Types = new();
    static object Prop(object o, string name) => o?.GetType().GetProperties().FirstOrDefault(p => p.Name == name && p.GetIndexParameters().Length == 0)?.GetValue(o);

    static readonly HashSet<object> Failed = [];

    /// <summary>Realizes the current Shell tab's page and gives new elements handlers; true if anything changed.</summary>
    static bool Ensure()
    {
        var window = Launcher.Window;
        if (window?.Page == null) return false;
        bool changed = false;
        if (window.Page is Shell shell && shell.CurrentItem?.CurrentItem?.CurrentItem is IShellContentController c && c.Page == null && Failed.Add(c))
        {
            try { c.GetOrCreateContent(); Failed.Remove(c); }
            catch (Exception e) { Launcher.Screen?.Print($"ERROR creating the page of tab \"{(((ShellContent)c).Parent as ShellSection)?.Title}\": {e.GetBaseException().Message}"); }
            changed = true;
        }
        var context = Launcher.Activity.MauiContext;
        changed |= StubHandlers.AttachTree(window.Page, context);
        foreach (var p in new[] { CurrentPage() }.Concat(ToolkitPopups()).Where(p => p != null))
            changed |= StubHandlers.AttachTree(p, context);
        return changed;
    }

    public static Page CurrentPage()
    {
        var root = Launcher.Window?.Page;
        static Page Top(Page p) => p switch
        {
            Shell s => s.CurrentPage, NavigationPage n => Top(n.CurrentPage), FlyoutPage f => Top(f.Detail),
            TabbedPage t => Top(t.CurrentPage), _ => p,
        };
        var modal = root?.Navigation.ModalStack.LastOrDefault();
        return Top(modal ?? root);
    }

    static object ToolkitPopupList() => FindType("CommunityToolkit.Maui.Views.Popup") is { } t
        ? t.GetField("Shown")?.GetValue(null) ?? t.GetProperty("Shown")?.GetValue(null) : null;
    static IEnumerable<Element> ToolkitPopups() =>
        ToolkitPopupList() is IEnumerable list ? list.OfType<Element>().Reverse().ToList() : [];

    /// <summary>A new start closes the toolkit popups (and the scanner readers) the previous one left open.</summary>
    internal static void ClosePopups()
    {
        (ToolkitPopupList() as IList)?.Clear();
        (FindType("Honeywell.AIDC.CrossPlatform.BarcodeReader")?.GetField("opened", BindingFlags.NonPublic | BindingFlags.Static)?.GetValue(null) as IList)?.Clear();
    }

    static bool IsSfPopup(Element e) => e.GetType().Name == "SfPopup";
    static bool IsOpen(Element e) => !IsSfPopup(e) || Prop(e, "IsOpen") is true;
    List<Element> Popups() => ToolkitPopups().Concat(Nodes(CurrentPage()).Select(n => n.E).Where(IsSfPopup)).ToList();

    record Node(Element E, int Row);

    /// <summary>The visible elements under e in order; a list's items are realized from its ItemTemplate (Row = item index).</summary>
    IEnumerable<Node> Nodes(Element e, int row = -1)
    {
        if (e == null || e is VisualElement { IsVisible: false } || !IsOpen(e)) yield break;
        RememberFields(e);
        yield return new(e, row);
        if (e is ItemsView or ListView)
        {
            int i = 0;
            foreach (var item in Items(e)) foreach (var n in Nodes(Realize(e, item), i++)) yield return n;
            yield break;
        }
        var titleView = Shell.GetTitleView(e);
        foreach (var child in ((IVisualTreeElement)e).GetVisualChildren().OfType<Element>().ToList())
            if (child != titleView) foreach (var n in Nodes(child, row)) yield return n;
    }

    static IEnumerable<object> Items(Element list) =>
        (Prop(list, "ItemsSource") as IEnumerable)?.Cast<object>().ToList() ?? [];

    // A row is reused only while the list keeps the same ItemsSource; a new one gets fresh rows, as a new adapter does.
    View Realize(Element list, object item)
    {
        if (item != null && rows.TryGetValue(item, out var r) && r.list == list && r.source == Prop(list, "ItemsSource")) return r.view;
        var template = (DataTemplate)Prop(list, "ItemTemplate");
        if (template is DataTemplateSelector selector) template = selector.SelectTemplate(item, list);
        var content = template?.CreateContent();
        if (content is Element el) el.Parent = list;
        if (content is BindableObject b) b.BindingContext = item;
        View view = content switch
        {
            View v => v,
            ViewCell vc => vc.View,
            TextCell tc => new Label { Text = string.Join(" | ", new[] { tc.Text, tc.Detail }.Where(t => !string.IsNullOrEmpty(t))) },
            _ => new Label { Text = item?.ToString() },
        };
        if (item != null) rows[item] = (list, Prop(list, "ItemsSource"), view);
        return view;
    }

    static void RememberFields(Element owner)
    {
        for (var t = owner.GetType(); t != null && !t.Assembly.GetName().Name.StartsWith("Microsoft.Maui"); t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (typeof(Element).IsAssignableFrom(f.FieldType) && f.GetValue(owner) is Element child && child != owner)
                    FieldNames.TryAdd(child, f.Name);
    }

    static string Name(Element e) => e.StyleId ?? (FieldNames.TryGetValue(e, out var n) ? n : null);

    static string Text(Element e) => e switch
    {
        Label l => l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(s => s.Text)) : l.Text,
        Button b => b.Text,
        ImageButton ib => (ib.Source as FileImageSource)?.File,
        InputView i => i.Text,
        RadioButton rb => rb.Content?.ToString(),
        Picker p => p.SelectedItem != null ? p.ItemDisplayBinding == null ? p.SelectedItem.ToString() : p.Items.ElementAtOrDefault(p.SelectedIndex) : null,
        _ => Prop(e, "Text") as string,
    };

    /// <summary>One line for a control, or null for layouts, idle spinners and other unnamed containers.</summary>
    string Describe(Element e)
    {
        string name = Name(e), text = Text(e);
        var line = new StringBuilder(e.GetType().Name);
        if (name != null) line.Append(' ').Append(name);
        if (text != null || e is InputView) line.Append($" \"{text}\"");
        line.Append(e switch
        {
            Entry { IsPassword: true } => " (password)",
            CheckBox cb => cb.IsChecked ? " [x]" : " [ ]",
            RadioButton rb => rb.IsChecked ? " (o)" : " ( )",
            Switch sw => sw.IsToggled ? " on" : " off",
            _ when IsSfPopup(e) => " (popup)",
            _ => "",
        });
        var running = Prop(e, "IsRunning");
        if (running is true) line.Append(" running");
        var items = Prop(e, "ItemsSource") as IEnumerable;
        if (items != null) line.Append($" ({items.Cast<object>().Count()} items)");
        foreach (var p in new[] { "Placeholder", "WatermarkText", "Hint", "Title" })
            if (e is not Page && Prop(e, p) is string { Length: > 0 } s) line.Append($" {p.ToLowerInvariant()}=\"{s}\"");
        if (e is VisualElement { IsFocused: true }) line.Append(" (focused)");
        if (e is VisualElement { IsEnabled: false }) line.Append(" (disabled)");
        bool tappable = e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
        if (tappable) line.Append(" (tappable)");
        bool leaf = e is Button or ImageButton or InputView or CheckBox or RadioButton or Switch or Picker or DatePicker or TimePicker
                    || e is Label && (name != null || !string.IsNullOrEmpty(text)) || items != null || IsSfPopup(e);
        return running is false || !(leaf || tappable || name != null && e is not (Layout or Border or ScrollView or Frame)) ? null : line.ToString();
    }

    void Show()
    {
        var page = CurrentPage();
        if (page == null) { Print("(no page)"); return; }
        Print($"PAGE {page.GetType().Name}{(string.IsNullOrEmpty(page.Title) ? "" : $" \"{page.Title}\"")}");
        if (Shell.GetTitleView(page) is View tv) PrintTree(tv, "  TITLE ");
        PrintTree(page, "  ");
        foreach (var popup in ToolkitPopups()) { Print("POPUP " + popup.GetType().Name); PrintTree(popup, "  "); }
        if (Launcher.Window.Page is Shell shell && Shell.GetTabBarIsVisible(page) && shell.CurrentItem is { } item)
        {
            var tabs = item.Items.Where(s => s.IsVisible && !string.IsNullOrEmpty(s.Title)).ToList();
            if (tabs.Count > 1) Print("TABS " + string.Join(" | ", tabs.Select(s => s == item.CurrentItem ? $"[{s.Title}]" : s.Title)));
        }
    }

    void PrintTree(Element root, string prefix)
    {
        var list = default(Element);
        var row = new List<string>();
        void Flush(int r) { if (row.Count > 0) Print($"{prefix}  {(IsSelected(list, r) ? "*" : " ")}[{r}] {string.Join(" | ", row)}"); row.Clear(); }
        int lastRow = -1;
        foreach (var n in Nodes(root).Skip(root is Page ? 1 : 0))
        {
            if (n.Row != lastRow) { Flush(lastRow); lastRow = n.Row; }
            if (n.Row < 0)
            {
                if (n.E is ItemsView or ListView) list = n.E;
                if (Describe(n.E) is { } line) Print(prefix + (!IsSfPopup(n.E) && IsInOpenSfPopup(n.E) ? "  " : "") + line);
            }
            else if (RowText(n.E) is { } t) row.Add(t);
        }
        Flush(lastRow);
    }

    static string RowText(Element e) => e switch
    {
        Button b => $"<{b.Text}>",
        CheckBox c => c.IsChecked ? "[x]" : "[ ]",
        InputView i => $"\"{i.Text}\"",
        _ => Text(e) is { Length: > 0 } t ? t : null,
    };

    bool IsSelected(Element list, int r)
    {
        var item = r >= 0 && list != null ? Items(list).ElementAtOrDefault(r) : null;
        return item != null && (Equals(Prop(list, "SelectedItem"), item) || (list is SelectableItemsView s && s.SelectedItems?.Contains(item) == true));
    }

    // ---- finding and acting ----

    /// <summary>Finds a control by x:Name, else by text/placeholder: open popups first, then the page and its title view.
    /// "NAME #N" picks the one in list row N.</summary>
    Node Find(string key, Func<Element, bool> prefer = null)
    {
        int row = -1;
        var hash = key.LastIndexOf(" #", StringComparison.Ordinal);
        if (hash > 0 && int.TryParse(key[(hash + 2)..], out row)) key = key[..hash].Trim();
        var page = CurrentPage();
        var onTop = ToolkitPopups().SelectMany(p => Nodes(p)).ToList();
        var nodes = onTop.Concat(Nodes(page)).Concat(Nodes(Shell.GetTitleView(page)))
            .Where(n => n.E is not VisualElement { InputTransparent: true })
            .OrderByDescending(n => onTop.Contains(n) || IsInOpenSfPopup(n.E)).ThenByDescending(n => prefer?.Invoke(n.E) ?? false).ToList();
        if (row >= 0) nodes = nodes.Where(n => n.Row == row).ToList();
        var hit = nodes.FirstOrDefault(n => string.Equals(Name(n.E), key, StringComparison.OrdinalIgnoreCase))
               ?? nodes.FirstOrDefault(n => string.Equals(Text(n.E)?.Trim(), key, StringComparison.OrdinalIgnoreCase) && n.E is not InputView)
               ?? nodes.FirstOrDefault(n => n.E is InputView iv && string.Equals(iv.Placeholder, key, StringComparison.OrdinalIgnoreCase));
        if (hit == null) Print($"?? no control \"{key}\" on {page?.GetType().Name}");
        return hit;
    }

    static bool IsInOpenSfPopup(Element e)
    {
        for (; e != null; e = e.Parent) if (IsSfPopup(e)) return true;
        return false;
    }

    static Task CommandTask(ICommand c) => Prop(c, "ExecutionTask") as Task;

    Task Act(string cmd, string arg)
    {
        var words = arg.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        switch (cmd)
        {
            case "show": Show(); return null;
            case "type": return Find(words.ElementAtOrDefault(0) ?? "", e => e is InputView) is { } t ? Type(t.E, words.ElementAtOrDefault(1) ?? "") : null;
            case "tap":
                return Find(arg, e => e is Button or ImageButton or CheckBox or RadioButton or Switch || e is View v && v.GestureRecognizers.Count > 0) is { } n ? Tap(n.E) : null;
            case "select":
                var sel = arg.LastIndexOf(' ');
                return sel > 0 && int.TryParse(arg[(sel + 1)..], out var index) ? Select(arg[..sel].Trim(), index) : Usage("select NAME INDEX");
            case "tab": return Tab(arg);
            case "back":
                if (!((IWindow)Launcher.Window).BackButtonClicked()) Print("(back not handled: Android would leave the app)");
                return null;
            case "go": return Shell.Current.GoToAsync(arg);
            case "scan": return Scan(arg);
            case "answer": AnswerYes = arg.ToLowerInvariant() is "yes" or "si" or "sí" or "y" or "s" or "accept"; return null;
            case "wait": return Task.Delay(TimeSpan.FromSeconds(double.TryParse(arg, System.Globalization.CultureInfo.InvariantCulture, out var s) ? s : 1));
            case "quit": Quit = true; return null;
            default: return Usage("show | type NAME TEXT | tap NAME-or-TEXT [#ROW] | select NAME INDEX | tab TITLE | back | go ROUTE | scan DATA | answer yes|no | wait SECONDS | quit");
        }
    }

    Task Usage(string usage) { Print("?? " + usage); return null; }

    async Task Type(Element e, string text)
    {
        if (e is not InputView input) { Print($"?? {Name(e) ?? e.GetType().Name} is not a text field"); return; }
        if (!input.IsEnabled || input.IsReadOnly) { Print($"({Name(e)} does not take text)"); return; }
        StubHandlers.Focus(input);
        await Task.Yield();
        // The whole text is set in one step, so TextChanged fires once, not once per keystroke as
        // typing on the phone does.
        input.Text = text;
        await Task.Yield();
        switch (input)
        {
            // Completed is raised after every typed text, as if the user pressed the keyboard's
            // done key; on the phone it fires only when they do.
            case Entry entry: ((IEntryController)entry).SendCompleted(); break;
            case Editor editor: editor.SendCompleted(); break;
            case SearchBar bar: ((ISearchBarController)bar).OnSearchButtonPressed(); break;
        }
        await Task.Yield();
        if (input.IsFocused) ((IView)input).IsFocused = false;
    }

    Task Tap(Element e)
    {
        if (e is VisualElement { IsEnabled: false }) { Print($"({Name(e) ?? Text(e)} is disabled)"); return null; }
        switch (e)
        {
            case Button b: ((IButtonController)b).SendPressed(); ((IButtonController)b).SendReleased(); ((IButtonController)b).SendClicked(); return CommandTask(b.Command);
            case ImageButton ib: ((IButtonController)ib).SendPressed(); ((IButtonController)ib).SendReleased(); ((IButtonController)ib).SendClicked(); return CommandTask(ib.Command);
            case CheckBox cb: cb.IsChecked = !cb.IsChecked; return null;
            case RadioButton rb: rb.IsChecked = true; return null;
            case Switch sw: sw.IsToggled = !sw.IsToggled; return null;
        }
        for (var v = e; v != null; v = v.Parent)
            if (v is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList() is { Count: > 0 } taps)
            {
                var send = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic);
                foreach (var tap in taps) send.Invoke(tap, [view, null]);
                return CommandTask(taps[0].Command);
            }
        Print($"({Name(e) ?? e.GetType().Name} does not respond to taps)");
        return null;
    }

    Task Select(string name, int index)
    {
        var node = Find(name);
        bool IsList(Element x) => Prop(x, "ItemsSource") != null || x is ItemsView or ListView or Picker;
        var list = node?.E is { } found && IsList(found) ? found : Nodes(CurrentPage()).Select(n => n.E).FirstOrDefault(IsList);
        if (list == null) return Usage($"select: no list \"{name}\"");
        // A Picker's index is set directly; no picker dialog opens as it would on the phone.
        var items = list is Picker pk && pk.ItemsSource == null ? pk.Items.Cast<object>().ToList() : Items(list).ToList();
        if (index < 0 || index >= items.Count) return Usage($"select: {Name(list) ?? list.GetType().Name} has {items.Count} items");
        var item = items[index];
        switch (list)
        {
            case ListView lv: lv.NotifyRowTapped(index, null); break;
            case SelectableItemsView { SelectionMode: SelectionMode.Multiple } m:
                // In multiple selection, selecting a chosen item again removes it, so the same
                // command toggles that row.
                if (!m.SelectedItems.Remove(item)) m.SelectedItems.Add(item);
                break;
            case SelectableItemsView { SelectionMode: SelectionMode.Single } s: s.SelectedItem = item; break;
            case Picker p: p.SelectedIndex = index; break;
            case ItemsView: Print($"({Name(list)} does not select items)"); break;
            default: list.GetType().GetProperty("SelectedItem")?.SetValue(list, item); break;
        }
        return null;
    }

    Task Tab(string title)
    {
        if (Launcher.Window.Page is not Shell shell) return Usage("tab: the app has no Shell");
        var section = shell.Items.SelectMany(i => i.Items).FirstOrDefault(s => s.IsVisible && string.Equals(s.Title, title, StringComparison.OrdinalIgnoreCase));
        if (section == null) return Usage("tab: no tab \"" + title + "\"");
        var item = (ShellItem)section.Parent;
        if (shell.CurrentItem != item) shell.CurrentItem = item;
        ((IShellItemController)item).ProposeSection(section);
        return null;
    }

    Task Scan(string data)
    {
        var trigger = FindType("Honeywell.AIDC.CrossPlatform.BarcodeReader", "Honeywell.AIDC.CrossPlatform")?.GetMethods(BindingFlags.Public | BindingFlags.Static)
            .OrderBy(m => m.Name != "Trigger").FirstOrDefault(m => m.GetParameters() is [{ ParameterType: var p }] && p == typeof(string));
        if (trigger == null) throw new InvalidOperationException("no Honeywell scanner on this device");
        // the scanner raises its events off the UI thread, as the Honeywell service does; async void handlers are counted
        return Task.Run(async () =>
        {
            SynchronizationContext.SetSynchronizationContext(new Counted());
            var task = trigger.Invoke(null, [data]) as Task ?? Task.CompletedTask;
            await task;
            if (Prop(task, "Result") is 0) Launcher.Screen?.Print("(no scanner reader is open: the scan is lost)");
        });
    }

    sealed class Counted : SynchronizationContext
    {
        public override void OperationStarted() => Ui.OperationStarted();
        public override void OperationCompleted() => Ui.OperationCompleted();
        public override SynchronizationContext CreateCopy() => this;
    }
}
