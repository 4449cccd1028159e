// Stand-in for Windows UI Automation. RootElement is the desktop in the JSON file that UIA_DESKTOP names.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace System.Windows
{
    public readonly record struct Point(double X, double Y);

    public record struct Rect(double Left, double Top, double Width, double Height)
    {
        public bool Contains(Point point)
        {
            return point.X >= Left && point.X <= Left + Width && point.Y >= Top && point.Y <= Top + Height;
        }
    }
}

namespace System.Windows.Automation
{
    public enum TreeScope
    {
        Children,
    }

    public class Condition
    {
        public static readonly Condition TrueCondition = new Condition();
    }

    public record ControlType(string ProgrammaticName);

    public class AutomationElementCollection : List<AutomationElement>
    {
    }

    public sealed record AutomationElement(AutomationElement.AutomationElementInformation Current, AutomationElementCollection? Children)
    {
        /// <summary>
        /// Without UIA_DESKTOP, Current is null, unlike the real desktop root.
        /// </summary>
        public static AutomationElement RootElement { get; } = Environment.GetEnvironmentVariable("UIA_DESKTOP") is string path
            ? JsonSerializer.Deserialize<AutomationElement>(File.ReadAllText(path))!
            : new AutomationElement(null!, null);

        /// <summary>
        /// Scope and condition are ignored, unlike UI Automation, which filters by them; null
        /// Children gives an empty collection.
        /// </summary>
        public AutomationElementCollection FindAll(TreeScope scope, Condition condition)
        {
            return Children ?? new AutomationElementCollection();
        }

        public sealed record AutomationElementInformation(
            ControlType ControlType, Rect BoundingRectangle, bool IsOffscreen, int NativeWindowHandle, int ProcessId,
            bool IsEnabled = true, string Name = "", string ClassName = "", string AutomationId = "", string HelpText = "", string LocalizedControlType = "", string ItemStatus = "");
    }
}
