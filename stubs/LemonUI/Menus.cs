// Replaces the LemonUI menu library, which no registry serves: only the members the scripts call.
// Menus really take the frame's menu controls from the host and draw through the host's TextElement.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using GTA;
using GTA.UI;
using LemonUI.Menus;

namespace LemonUI
{
    public class ObjectPool
    {
        private readonly List<NativeMenu> menus = new List<NativeMenu>();

        public void Add(NativeMenu menu) => menus.Add(menu);

        /// <summary>
        /// The menus visible when this call begins take this frame's controls; a menu opened
        /// meanwhile takes them from the next frame. Then every visible menu is drawn.
        /// </summary>
        public void Process()
        {
            foreach (NativeMenu menu in menus.Where(m => m.Visible).ToList())
                if (menu.Visible) menu.ProcessControls();
            foreach (NativeMenu menu in menus.Where(m => m.Visible))
                menu.Draw();
        }
    }
}

namespace LemonUI.Menus
{
    public class SelectedEventArgs : EventArgs
    {
        public SelectedEventArgs(int index) { Index = index; }
        public int Index { get; }
    }

    public delegate void SelectedEventHandler(object sender, SelectedEventArgs e);

    public class NativeMenu
    {
        private int selectedIndex;

        public NativeMenu(string title, string subtitle)
        {
            Title = title;
            Subtitle = subtitle;
        }

        public string Title { get; set; }
        public string Subtitle { get; set; }
        public PointF Offset { get; set; }
        public List<NativeItem> Items { get; } = new List<NativeItem>();
        public bool Visible { get; set; }

        public int SelectedIndex
        {
            get => selectedIndex;
            set
            {
                if (value == selectedIndex) return;
                selectedIndex = value;
                SelectedIndexChanged?.Invoke(this, new SelectedEventArgs(value));
            }
        }

        public event SelectedEventHandler SelectedIndexChanged;

        public void Add(NativeItem item) => Items.Add(item);

        public void Clear() => Items.Clear();

        /// <summary>
        /// Reads only the just-pressed cancel, up, down and accept controls and takes no mouse
        /// input, unlike LemonUI menus, which the mouse can also drive.
        /// </summary>
        internal void ProcessControls()
        {
            int count = Items.Count;
            if (Game.IsControlJustPressed(Control.FrontendCancel))
                Visible = false;
            else if (count == 0)
                return;
            else if (Game.IsControlJustPressed(Control.FrontendUp))
                SelectedIndex = (Math.Min(selectedIndex, count - 1) + count - 1) % count;
            else if (Game.IsControlJustPressed(Control.FrontendDown))
                SelectedIndex = (Math.Min(selectedIndex, count - 1) + 1) % count;
            else if (Game.IsControlJustPressed(Control.FrontendAccept))
            {
                NativeItem item = Items[Math.Min(selectedIndex, count - 1)];
                if (item.Enabled) item.Activate();
            }
        }

        internal void Draw()
        {
            float y = Offset.Y;
            void Line(string text)
            {
                new TextElement(text, new PointF(Offset.X, y), 0.35f, Color.White).Draw();
                y += 20f;
            }

            Line(Title);
            Line(Subtitle);
            for (int i = 0; i < Items.Count; i++)
                Line((i == selectedIndex ? "> " : "  ") + Items[i].Title + (Items[i].Enabled ? "" : " (disabled)"));
            if (selectedIndex < Items.Count && !string.IsNullOrEmpty(Items[selectedIndex].Description))
                Line(Items[selectedIndex].Description);
        }
    }

    public class NativeItem
    {
        public NativeItem(string title, string description = "")
        {
            Title = title;
            Description = description;
        }

        public string Title { get; set; }
        public string Description { get; set; }
        public bool Enabled { get; set; } = true;

        public event EventHandler Activated;

        internal void Activate() => Activated?.Invoke(this, EventArgs.Empty);
    }
}
