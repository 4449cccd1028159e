using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Windows.Automation;

namespace Dalvetra.UiaHelper;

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
    public int? MaxDepth { get; set; }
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

internal sealed class SnapshotNode
{
    public int Id { get; set; }
    public int? ParentId { get; set; }
    public int Depth { get; set; }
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
