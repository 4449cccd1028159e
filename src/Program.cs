/*
 * Reads one JSON request per stdin line, snapshots the UI Automation tree of the top-level window
 * under a screen point, and writes one JSON response line to stdout for each request. Main
 * deserializes with web defaults (camelCase names, case-insensitive matching) and sends only the
 * "snapshot" command to Snapshot. Snapshot picks the window, records its root details, then walks
 * its subtree depth-first with an explicit stack. The walk flattens elements into a list in which
 * each node's parent link is an index into that same list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.Json;
using System.Windows.Automation;

namespace Dalvetra.UiaHelper;

/// <summary>
/// Snapshot uses X and Y to pick the window, MaxDepth to stop descending, and ExcludeOffscreen to
/// drop elements.
/// </summary>
internal sealed class ProbeRequest
{
    public int Id { get; set; }
    public string Command { get; set; }
    public double X { get; set; }
    public double Y { get; set; }
    public int? ParentLimit { get; set; }
    public int? ChildLimit { get; set; }
    public int? SiblingLimit { get; set; }
    public List<string>? ExcludeHandles { get; set; }
    /// <summary>
    /// Compared by equality with a frame's depth, where the window is depth 0. Null never equals an
    /// int, so the walk is unbounded. A value of 0 records only the window itself.
    /// </summary>
    public int? MaxDepth { get; set; }
    /// <summary>
    /// When set, an offscreen element is dropped together with its whole subtree, because its
    /// children are never pushed.
    /// </summary>
    public bool ExcludeOffscreen { get; set; }
    public DisplayBoundsEntry? DisplayBounds { get; set; }
    public List<SeedPointEntry>? SeedPoints { get; set; }
    public int? Quality { get; set; }
    public int? TargetWidth { get; set; }
    public List<int>? AlreadyPrimedProcessIds { get; set; }
    public List<int>? ExcludeProcessIds { get; set; }
}

internal sealed class SeedPointEntry
{
    public double X { get; set; }
    public double Y { get; set; }
}

/// <summary>
/// Ok defaults to false, so failure responses set only Reason.
/// </summary>
internal sealed class ProbeResponse
{
    public int Id { get; set; }
    public bool Ok { get; set; }
    public string? Reason { get; set; }
    public string? Details { get; set; }
    public string Name { get; set; } = string.Empty;
    public string ControlType { get; set; } = string.Empty;
    public string AutomationId { get; set; } = string.Empty;
    public int Left { get; set; }
    public int Top { get; set; }
    public int Width { get; set; }
    public int Height { get; set; }
    public bool IsEnabled { get; set; } = true;
    public bool? IsSelected { get; set; }
    public bool HasKeyboardFocus { get; set; }
    public string ExpandCollapseState { get; set; } = string.Empty;
    public string ToggleState { get; set; } = string.Empty;
    public string ValueHash { get; set; } = string.Empty;
    public List<NeighborhoodCandidate>? Candidates { get; set; }
    public long RootNativeHandle { get; set; }
    public int RootProcessId { get; set; }
    public string RootName { get; set; } = string.Empty;
    public string RootControlType { get; set; } = string.Empty;
    public string RootAutomationId { get; set; } = string.Empty;
    public string RootClassName { get; set; } = string.Empty;
    public string RootAppName { get; set; } = string.Empty;
    public string RootProcessName { get; set; } = string.Empty;
    /// <summary>
    /// This and RootDescendantCount stay -1 on responses that never reach the traversal.
    /// </summary>
    public int RootChildCount { get; set; } = -1;
    public int RootDescendantCount { get; set; } = -1;
    public List<SnapshotNode>? Nodes { get; set; }
    public List<WindowPickTraceEntry>? WindowPickTrace { get; set; }
    public long WarmupMs { get; set; }
    public long SnapshotMs { get; set; }
    public bool Truncated { get; set; }
    public string? Jpeg { get; set; }
    public long? CaptureMs { get; set; }
    public List<int> PrimedProcessIds { get; set; }
    public List<int> SkippedProcessIds { get; set; }
}

/// <summary>
/// A pending stack entry holding an element and the position data its node will receive. ParentId
/// is the list index of the parent's node, which was already recorded.
/// </summary>
internal sealed class SnapshotTraversalFrame
{
    public SnapshotTraversalFrame(AutomationElement element, int? parentId, int depth, int indexInParent)
    {
        Element = element;
        ParentId = parentId;
        Depth = depth;
        IndexInParent = indexInParent;
    }

    public AutomationElement Element { get; }
    public int? ParentId { get; }
    public int Depth { get; }
    public int IndexInParent { get; }
}

/// <summary>
/// Id equals the node's position in the Nodes list, so ParentId can be resolved by indexing.
/// </summary>
internal sealed class SnapshotNode
{
    public int Id { get; set; }
    public int? ParentId { get; set; }
    public int Depth { get; set; }
    /// <summary>
    /// Position among all children that FindAll returned for the parent, including siblings later
    /// dropped as offscreen, so the recorded indices can have gaps.
    /// </summary>
    public int IndexInParent { get; set; }
    public bool IsOffscreen { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Type { get; set; } = string.Empty;
    public string ControlType { get; set; } = string.Empty;
    public string Class { get; set; } = string.Empty;
    public string AutomationId { get; set; } = string.Empty;
    public SnapshotRect Rect { get; set; } = new SnapshotRect();
    public bool IsEnabled { get; set; } = true;
    public string HelpText { get; set; } = string.Empty;
    public string Value { get; set; } = string.Empty;
    public string LocalizedControlType { get; set; } = string.Empty;
    public string ItemStatus { get; set; } = string.Empty;
    public string LabeledBy { get; set; } = string.Empty;
}

internal sealed class SnapshotRect
{
    public int Left { get; set; }
    public int Top { get; set; }
    public int Width { get; set; }
    public int Height { get; set; }
}

internal sealed class DisplayBoundsEntry
{
}

internal sealed class NeighborhoodCandidate
{
}

internal sealed class WindowPickTraceEntry
{
}

internal static class Program
{
    private static void Main()
    {
        JsonSerializerOptions options = new JsonSerializerOptions(JsonSerializerDefaults.Web);
        string? line;
        // The loop ends when stdin reaches end of stream and ReadLine returns null.
        while ((line = Console.ReadLine()) != null)
        {
            // A line that is not valid JSON makes Deserialize throw, which leaves Main and ends
            // the loop.
            ProbeRequest request = JsonSerializer.Deserialize<ProbeRequest>(line, options)!;
            // The command match is exact and case-sensitive.
            ProbeResponse response = request.Command == "snapshot" ? Snapshot(request) : new ProbeResponse { Reason = "unknown-command" };
            // Set after dispatch so that every response, including error responses, echoes the
            // caller's Id.
            response.Id = request.Id;
            Console.WriteLine(JsonSerializer.Serialize(response, options));
        }
    }

    private static ProbeResponse Snapshot(ProbeRequest request)
    {
        // Only direct children of the desktop root are checked. The first one, in the order UI
        // Automation returns them, whose bounds contain the point wins, and Rect.Contains counts
        // the edges as inside.
        AutomationElement? window = AutomationElement.RootElement.FindAll(TreeScope.Children, Condition.TrueCondition).Cast<AutomationElement>()
            .FirstOrDefault(element => element.Current.BoundingRectangle.Contains(new System.Windows.Point(request.X, request.Y)));
        if (window == null)
        {
            return new ProbeResponse { Reason = "no-window" };
        }

        List<SnapshotNode> nodes = new List<SnapshotNode>();
        AutomationElement.AutomationElementInformation root = window.Current;
        ProbeResponse response = new ProbeResponse
        {
            Ok = true,
            RootNativeHandle = root.NativeWindowHandle,
            RootProcessId = root.ProcessId,
            RootName = root.Name,
            RootControlType = root.ControlType.ProgrammaticName,
            RootAutomationId = root.AutomationId,
            RootClassName = root.ClassName,
            RootChildCount = window.FindAll(TreeScope.Children, Condition.TrueCondition).Count,
            Nodes = nodes,
        };
        // Started after the root details and child count are read, so SnapshotMs covers only the
        // traversal.
        Stopwatch stopwatch = Stopwatch.StartNew();
        Stack<SnapshotTraversalFrame> stack = new Stack<SnapshotTraversalFrame>();
        // The root frame has no parent, depth 0 and index 0.
        stack.Push(new SnapshotTraversalFrame(window, null, 0, 0));
        while (stack.Count > 0)
        {
            SnapshotTraversalFrame frame = stack.Pop();
            AutomationElement.AutomationElementInformation current = frame.Element.Current;
            if (request.ExcludeOffscreen && current.IsOffscreen)
            {
                continue;
            }

            System.Windows.Rect rect = current.BoundingRectangle;
            nodes.Add(new SnapshotNode
            {
                Id = nodes.Count,
                ParentId = frame.ParentId,
                Depth = frame.Depth,
                IndexInParent = frame.IndexInParent,
                Name = current.Name,
                ControlType = current.ControlType.ProgrammaticName,
                Class = current.ClassName,
                AutomationId = current.AutomationId,
                Rect = new SnapshotRect { Left = (int)rect.Left, Top = (int)rect.Top, Width = (int)rect.Width, Height = (int)rect.Height },
                IsEnabled = current.IsEnabled,
                IsOffscreen = current.IsOffscreen,
                HelpText = current.HelpText,
                LocalizedControlType = current.LocalizedControlType,
                ItemStatus = current.ItemStatus,
            });
            // Children are fetched before the depth check so that Truncated can report whether
            // anything was cut off.
            AutomationElementCollection children = frame.Element.FindAll(TreeScope.Children, Condition.TrueCondition);
            // With MaxDepth 1, the window pushes its depth-1 children. Each depth-1 node that has
            // children sets Truncated and is not expanded.
            if (frame.Depth == request.MaxDepth)
            {
                response.Truncated |= children.Count > 0;
                continue;
            }

            // Children are pushed in reverse so index 0 is popped first, which keeps nodes in
            // preorder. nodes.Count - 1 is the index of the node just added for this frame.
            for (int index = children.Count - 1; index >= 0; index--)
            {
                stack.Push(new SnapshotTraversalFrame(children[index], nodes.Count - 1, frame.Depth + 1, index));
            }
        }

        // The minus one leaves out the window's own node. If the window itself is offscreen and
        // excluded, the list is empty and the count is -1.
        response.RootDescendantCount = nodes.Count - 1;
        response.SnapshotMs = stopwatch.ElapsedMilliseconds;
        return response;
    }
}
