/*
 * A small tool-strip window lets the user pick one of four direction buttons, stores the pick as
 * an integer in Operate and keeps exactly one button checked. Each pick, and each close that does
 * not come from ForceCloseForm, sends WM_ACTIVATEAPP to a target window and then a synthetic
 * Escape key press. IsPick records whether the window is still picking. Callers read Operate and
 * IsPick, and call ForceCloseForm to close the window without that Escape.
 */
using WelviVio.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace RMEDraw.IsometricDrawing
{
    public class CheckDrawForm : HYBaseForm
    {
        /// <summary>
        /// Holds the four direction buttons once Load runs; SetCheck walks this list, so before
        /// Load it is empty and SetCheck changes nothing.
        /// </summary>
        private List<ToolStripButton> _List;
        /// <summary>
        /// Revit's main window handle; Escape falls back to it when Tag is null, and
        /// Form_MouseLeave always targets it.
        /// </summary>
        public IWin32Window m_hWndRevit;
        /// <summary>
        /// Direction chosen by the last button click, parsed from that button's Tag, so 1 to 4 with
        /// the designer values.
        /// </summary>
        public int Operate = 1;

        /// <summary>
        /// 指示窗口是否失去焦点
        /// </summary>
        public bool IsPick;

        /// <summary>
        /// Set only by ForceCloseForm, so the closing handler skips its Escape.
        /// </summary>
        private bool isForceClose;

        public CheckDrawForm(IWin32Window hWndRevit)
        {
            _List = new List<ToolStripButton>();

            Operate = 1;
            IsPick = true;
            InitializeComponent();
            m_hWndRevit = hWndRevit;
        }

        /// <summary>
        /// 窗口的模拟按键
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "keybd_event")]
        public static extern void keybd_event(byte bVk, byte bScan, int dwFlags, int dwExtraInfo);

        [DllImport("user32.dll", EntryPoint = "SendMessageA")]
        public static extern int SendMessage(IntPtr hwnd, int wMsg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// 切换窗体，使触发hook
        /// </summary>
        private void Escape()
        {
            const int VK_ESCAPE = 0x1B;

            const int KEYEVENTF_KEYDOWN = 0;
            const int KEYEVENTF_KEYUP = 2;
            const int WM_ACTIVATEAPP = 0x0007;

            // Tag, when set, must hold a boxed IntPtr window handle, since any other object fails
            // the unboxing cast. The message reaches that window before the key down and key up
            // pair, which together make one Escape press.
            SendMessage(Tag != null ? (IntPtr)Tag : m_hWndRevit.Handle, WM_ACTIVATEAPP, IntPtr.Zero, IntPtr.Zero);

            keybd_event(VK_ESCAPE, 0, KEYEVENTF_KEYDOWN, 0);
            keybd_event(VK_ESCAPE, 0, KEYEVENTF_KEYUP, 0);
        }

        /// <summary>
        /// 窗口获取焦点
        /// </summary>
        public void SetFocus()
        {
            Focus();
        }

        /// <summary>
        /// 窗口加载事件
        /// </summary>
        private void MainForm_Load(object o, EventArgs s)
        {
            _List.Clear();
            _List.Add(tsbtn_Top);
            _List.Add(tsbtn_Down);
            _List.Add(tsbtn_Left);
            _List.Add(tsbtn_Right);

            // Selects the first direction on load, which also sets Operate to 1 and sends Escape.
            Form_ItemClick(tsbtn_Top, null);
        }

        private void Form_ItemClick(object o, EventArgs s)
        {
            ToolStripButton toolStripButton = o as ToolStripButton;

            // Tag must be a numeric string ("1" to "4"); a non-numeric Tag makes Convert.ToInt32
            // throw.
            Operate = Convert.ToInt32(toolStripButton.Tag);

            SetCheck(toolStripButton);

            IsPick = true;

            Escape();
        }

        /// <summary>
        /// 只允许选择其中一个进行绘制
        /// </summary>
        private void SetCheck(ToolStripButton o)
        {
            // The buttons use CheckOnClick, so clicking an already checked button toggles it off
            // before Click fires. This loop re-checks the clicked button and clears the other
            // three, so clicking Top twice still leaves Top checked.
            for (int i = 0; i < _List.Count; i++)
            {
                _List[i].CheckState = (_List[i] == o) ? CheckState.Checked : CheckState.Unchecked;
            }
        }

        /// <summary>
        /// 强制关闭， 释放hook
        /// </summary>
        public void ForceCloseForm()
        {
            isForceClose = true;
            Close();
        }

        /// <summary>
        /// 窗口关闭事件 
        /// </summary>
        private void Wpf_Closing(object o, FormClosingEventArgs s)
        {
            // A forced close returns without touching IsPick or sending Escape.
            if (isForceClose)
                return;
            IsPick = false;//表示窗口已经失去焦点

            Escape();//窗口关闭会触发事件 IsPick = true; 强制关闭窗口，但不退出命令
        }

        /// <summary>
        /// 窗口的按键事件
        /// </summary>
        private void Wpf_KeyDown(object o, KeyEventArgs s)
        {
            if (s.KeyCode == Keys.Escape)
            {
                // Escape closes the window only after Wpf_Closing has cleared IsPick; any button
                // click sets it back to true.
                if (!IsPick)
                {
                    Close();
                }
            }
        }

        private void BeforeSelector(object o, EventArgs s)
        {
            SetFocus();
        }

        private void Form_MouseLeave(object o, EventArgs s)
        {
            const int WM_ACTIVATEAPP = 0x0007;

            // Unlike Escape, this ignores Tag and always targets the Revit window.
            SendMessage(m_hWndRevit.Handle, WM_ACTIVATEAPP, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// This method overrides Dispose in order to clean up private resources.
        /// </summary>
        /// <param name="disposing">This is true if called from Dispose, or false if it was called from the destructor.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private IContainer components;

        private ToolStrip toolStrip;

        private ToolStripButton tsbtn_Top;

        private ToolStripButton tsbtn_Down;

        private ToolStripButton tsbtn_Left;

        private ToolStripButton tsbtn_Right;

        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(CheckDrawForm));
            this.toolStrip = new ToolStrip();
            this.tsbtn_Top = new ToolStripButton();
            this.tsbtn_Down = new ToolStripButton();
            this.tsbtn_Left = new ToolStripButton();
            this.tsbtn_Right = new ToolStripButton();
            this.toolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip
            // 
            this.toolStrip.Items.AddRange(new ToolStripItem[]
            {
                this.tsbtn_Top,
                this.tsbtn_Down,
                this.tsbtn_Left,
                this.tsbtn_Right
            });
            this.toolStrip.Location = new Point(0, 0);
            this.toolStrip.Name = "toolStrip";
            this.toolStrip.Size = new Size(106, 25);
            this.toolStrip.TabIndex = 3;
            this.toolStrip.Text = "toolStrip1";
            // 
            // tsbtn_Top
            // 
            this.tsbtn_Top.CheckOnClick = true;
            this.tsbtn_Top.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.tsbtn_Top.Image = (Image)resources.GetObject("tsbtn_Top.Image");
            this.tsbtn_Top.ImageTransparentColor = Color.Magenta;
            this.tsbtn_Top.Name = "tsbtn_Top";
            this.tsbtn_Top.Size = new Size(23, 22);
            this.tsbtn_Top.Tag = "1";
            this.tsbtn_Top.Text = "toolStripLabel1";
            this.tsbtn_Top.ToolTipText = "最右视图";
            this.tsbtn_Top.Click += this.Form_ItemClick;
            this.tsbtn_Top.MouseEnter += this.BeforeSelector;
            // 
            // tsbtn_Down
            // 
            this.tsbtn_Down.CheckOnClick = true;
            this.tsbtn_Down.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.tsbtn_Down.Image = (Image)resources.GetObject("tsbtn_Down.Image");
            this.tsbtn_Down.ImageTransparentColor = Color.Magenta;
            this.tsbtn_Down.Name = "tsbtn_Down";
            this.tsbtn_Down.Size = new Size(23, 22);
            this.tsbtn_Down.Tag = "2";
            this.tsbtn_Down.Text = "toolStripLabel1";
            this.tsbtn_Down.ToolTipText = "北立面图";
            this.tsbtn_Down.Click += this.Form_ItemClick;
            this.tsbtn_Down.MouseEnter += this.BeforeSelector;
            // 
            // tsbtn_Left
            // 
            this.tsbtn_Left.CheckOnClick = true;
            this.tsbtn_Left.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.tsbtn_Left.Image = (Image)resources.GetObject("tsbtn_Left.Image");
            this.tsbtn_Left.ImageTransparentColor = Color.Magenta;
            this.tsbtn_Left.Name = "tsbtn_Left";
            this.tsbtn_Left.Size = new Size(23, 22);
            this.tsbtn_Left.Tag = "3";
            this.tsbtn_Left.Text = "toolStripLabel1";
            this.tsbtn_Left.ToolTipText = "西立面图";
            this.tsbtn_Left.Click += this.Form_ItemClick;
            this.tsbtn_Left.MouseEnter += this.BeforeSelector;
            // 
            // tsbtn_Right
            // 
            this.tsbtn_Right.CheckOnClick = true;
            this.tsbtn_Right.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.tsbtn_Right.Image = (Image)resources.GetObject("tsbtn_Right.Image");
            this.tsbtn_Right.ImageTransparentColor = Color.Magenta;
            this.tsbtn_Right.Name = "tsbtn_Right";
            this.tsbtn_Right.Size = new Size(23, 22);
            this.tsbtn_Right.Tag = "4";
            this.tsbtn_Right.Text = "toolStripLabel12";
            this.tsbtn_Right.ToolTipText = "平立面图";
            this.tsbtn_Right.Click += this.Form_ItemClick;
            this.tsbtn_Right.MouseEnter += this.BeforeSelector;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(106, 27);
            this.ControlBox = false;
            this.Controls.Add(this.toolStrip);
            this.Name = "MainForm";
            this.Text = "视图方向";
            this.FormClosing += this.Wpf_Closing;
            this.Load += this.MainForm_Load;
            this.KeyDown += this.Wpf_KeyDown;
            this.MouseLeave += this.Form_MouseLeave;
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
