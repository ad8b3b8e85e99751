// Stands in for office.dll's command bars (Microsoft.Office.Core.CommandBars and its controls): the
// legacy toolbars and menus of an Office window, kept in memory. Execute on a button raises its Click
// event as a user's click would.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Office.Core
{
    public enum MsoControlType
    {
        msoControlCustom = 0,
        msoControlButton = 1,
        msoControlEdit = 2,
        msoControlDropdown = 3,
        msoControlComboBox = 4,
        msoControlPopup = 10
    }

    public enum MsoButtonStyle
    {
        msoButtonAutomatic = 0,
        msoButtonIcon = 1,
        msoButtonCaption = 2,
        msoButtonIconAndCaption = 3
    }

    public enum MsoBarPosition
    {
        msoBarLeft = 0,
        msoBarTop = 1,
        msoBarRight = 2,
        msoBarBottom = 3,
        msoBarFloating = 4,
        msoBarPopup = 5,
        msoBarMenuBar = 6
    }

    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

    public interface _CommandBarButtonEvents_Event
    {
        event _CommandBarButtonEvents_ClickEventHandler Click;
    }

    public interface CommandBars : IEnumerable
    {
        int Count { get; }

        CommandBar this[object Index] { get; }

        CommandBar Add(object Name, object Position, object MenuBar, object Temporary);
    }

    public interface CommandBar
    {
        string Name { get; set; }

        MsoBarPosition Position { get; set; }

        int Top { get; set; }

        int Left { get; set; }

        int RowIndex { get; set; }

        bool Visible { get; set; }

        CommandBarControls Controls { get; }

        void Delete();
    }

    public interface CommandBarControls : IEnumerable
    {
        int Count { get; }

        CommandBarControl this[object Index] { get; }

        CommandBarControl Add(object Type, object Id, object Parameter, object Before, object Temporary);
    }

    public interface CommandBarControl
    {
        MsoControlType Type { get; }

        string Caption { get; set; }

        string Tag { get; set; }

        string TooltipText { get; set; }

        bool Visible { get; set; }

        bool BeginGroup { get; set; }

        void Execute();

        void Delete(object Temporary);
    }

    public interface _CommandBarButton : CommandBarControl
    {
        MsoButtonStyle Style { get; set; }

        stdole.IPictureDisp Picture { get; set; }
    }

    public interface CommandBarButton : _CommandBarButton, _CommandBarButtonEvents_Event
    {
    }

    public interface CommandBarPopup : CommandBarControl
    {
        CommandBarControls Controls { get; }
    }

    public class CommandBarsClass : CommandBars
    {
        private readonly List<CommandBar> bars = new List<CommandBar>();

        public int Count => bars.Count;

        /// <summary>By 1-based position or by name, as Office indexes its collections.</summary>
        public CommandBar this[object Index]
        {
            get
            {
                if (Index is string name)
                {
                    return bars.Find(b => string.Equals(b.Name, name, StringComparison.OrdinalIgnoreCase)) ?? throw new ArgumentException("No command bar named " + name);
                }
                return bars[Convert.ToInt32(Index) - 1];
            }
        }

        public CommandBar Add(object Name, object Position, object MenuBar, object Temporary)
        {
            var bar = new CommandBarClass(this) { Name = Name as string ?? string.Empty };
            if (Position is MsoBarPosition position)
            {
                bar.Position = position;
            }
            bars.Add(bar);
            return bar;
        }

        internal void Remove(CommandBar bar) => bars.Remove(bar);

        public IEnumerator GetEnumerator() => bars.GetEnumerator();
    }

    public class CommandBarClass : CommandBar
    {
        private readonly CommandBarsClass owner;

        internal CommandBarClass(CommandBarsClass owner)
        {
            this.owner = owner;
        }

        public string Name { get; set; }

        public MsoBarPosition Position { get; set; } = MsoBarPosition.msoBarTop;

        public int Top { get; set; }

        public int Left { get; set; }

        public int RowIndex { get; set; }

        public bool Visible { get; set; }

        public CommandBarControls Controls { get; } = new CommandBarControlsClass();

        public void Delete() => owner.Remove(this);
    }

    public class CommandBarControlsClass : CommandBarControls
    {
        private readonly List<CommandBarControl> controls = new List<CommandBarControl>();

        public int Count => controls.Count;

        public CommandBarControl this[object Index]
        {
            get
            {
                if (Index is string caption)
                {
                    return controls.Find(c => string.Equals(c.Caption, caption, StringComparison.OrdinalIgnoreCase)) ?? throw new ArgumentException("No control captioned " + caption);
                }
                return controls[Convert.ToInt32(Index) - 1];
            }
        }

        /// <summary>Before is a 1-based position; missing puts the control at the end.</summary>
        public CommandBarControl Add(object Type, object Id, object Parameter, object Before, object Temporary)
        {
            var type = Type is MsoControlType t ? t : MsoControlType.msoControlButton;
            CommandBarControlClass control = type == MsoControlType.msoControlPopup
                ? (CommandBarControlClass)new CommandBarPopupClass(this)
                : new CommandBarButtonClass(this, type);
            if (Before is int before && before >= 1 && before <= controls.Count)
            {
                controls.Insert(before - 1, control);
            }
            else
            {
                controls.Add(control);
            }
            return control;
        }

        internal void Remove(CommandBarControl control) => controls.Remove(control);

        public IEnumerator GetEnumerator() => controls.GetEnumerator();
    }

    public abstract class CommandBarControlClass : CommandBarControl
    {
        private readonly CommandBarControlsClass owner;

        protected CommandBarControlClass(CommandBarControlsClass owner, MsoControlType type)
        {
            this.owner = owner;
            Type = type;
        }

        public MsoControlType Type { get; }

        public string Caption { get; set; } = string.Empty;

        public string Tag { get; set; } = string.Empty;

        public string TooltipText { get; set; } = string.Empty;

        public bool Visible { get; set; } = true;

        public bool BeginGroup { get; set; }

        public abstract void Execute();

        public void Delete(object Temporary) => owner.Remove(this);
    }

    public class CommandBarButtonClass : CommandBarControlClass, CommandBarButton
    {
        internal CommandBarButtonClass(CommandBarControlsClass owner, MsoControlType type)
            : base(owner, type)
        {
        }

        public MsoButtonStyle Style { get; set; }

        public stdole.IPictureDisp Picture { get; set; }

        public event _CommandBarButtonEvents_ClickEventHandler Click;

        public override void Execute()
        {
            bool cancelDefault = false;
            Click?.Invoke(this, ref cancelDefault);
        }
    }

    public class CommandBarPopupClass : CommandBarControlClass, CommandBarPopup
    {
        internal CommandBarPopupClass(CommandBarControlsClass owner)
            : base(owner, MsoControlType.msoControlPopup)
        {
        }

        public CommandBarControls Controls { get; } = new CommandBarControlsClass();

        /// <summary>Opening a popup only shows its controls.</summary>
        public override void Execute()
        {
        }
    }
}
