/*
 * A Windows Forms dialog that collects the options for generating an isometric pipe drawing in
 * Revit: the generation zone, how pipes are searched, the X/Y/Z annotation distances and the view
 * scale. On load it passes defaults to the base form's restore routine and blocks the by-level
 * option outside floor plans. OK closes only after validation, while the other two buttons close
 * with Cancel or Abort. The caller reads the public getters after the dialog closes. On closing,
 * the fields are checked silently and then saved back through the base form.
 */
using WelviVio.Controls;
using Autodesk.Revit.DB;
using WelviVio.LIB.HYControls;
using System.Linq;
using Autodesk.Revit.UI;
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using View = Autodesk.Revit.DB.View;

namespace RMEDraw.IsometricDrawing
{
    /// <summary>
    /// 窗体: 等轴测图生成
    /// </summary>
    public class IsometricDrawingForm : HYBaseForm
    {
        private UIDocument uidoc;
        /// <summary>
        /// Captured once in the constructor and used by Form_Load to decide whether the by-level
        /// option may stay enabled.
        /// </summary>
        private ViewType m_ActiveViewType;

        #region 构造函数
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IsometricDrawingForm(UIDocument uidoc)
            : base()
        {
            this.uidoc = uidoc;
            InitializeComponent();

            //获取当前视图类型
            m_ActiveViewType = this.uidoc.ActiveView.ViewType;
        }
        #endregion

        #region 事件
        /// <summary>
        /// 窗体关闭事件
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Form_FormClosing(object o, FormClosingEventArgs s)
        {
            // 检查输入数值（不提示）
            CheckTextBoxData(false);
            // 保存用户数据
            SaveUserDataIntoXML();
        }

        /// <summary>
        /// 窗体加载事件
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Form_Load(object o, EventArgs s)
        {
            // The lambda holds the default control values handed to the base restore routine. Its
            // X, Y and Z defaults match the "1" reset used in CheckTextBoxData.
            GetXMLSaveDataSetIntoCtrl(() =>
            {
                //默认按全系统生成
                rbAllSys.Checked = true;

                //默认按系统缩写检索管道
                rbNotUseSetWord.Checked = true;

                //x\y\z分别为复位默认数据
                tbXScale.Text = "1";
                tbYScale.Text = "1";
                tbZScale.Text = "1";

                //生成视图比例默认选中第一项
                cbbSetViewScaleVlaue.SelectedIndex = 0;
            });

            //非平面视图时不可按楼层生成，若上次选中按楼层则改为按范围生成
            if (m_ActiveViewType != ViewType.FloorPlan)
            {
                // A by-level choice restored from earlier use would otherwise stay selected while
                // disabled, and GetFormSelectDrawingZone would still return Level.
                if (radioButton2.Checked)
                {
                    radioButton3.Checked = true;
                }

                radioButton2.Enabled = false;
            }
        }

        /// <summary>
        /// 输入数值控件检查
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CheckTextBoxData(bool isTipMsg = true)
        {   
            //是否是正确数值
            if (!CheckNumber(tbXScale) || !CheckNumber(tbYScale) || !CheckNumber(tbZScale))
            {
                //数值重新复位
                tbXScale.Text = "1";
                tbYScale.Text = "1";
                tbZScale.Text = "1";
                //提示
                if (isTipMsg)
                {
                    HYMessageBox.Show("轴测图三个方向批注距离必须在0~3的正整数范围内！");
                }
                // All three fields are reset even if only one is invalid; e.g. X="5", Y="2" leaves
                // X, Y and Z all at "1". When called on closing, this reset makes invalid values
                // get saved as 1.
                return false;
            }

            //选择使用过滤字符时，过滤字符不能为空
            if (CheckIsUseSetPipeWord() && string.IsNullOrEmpty(GetPipeSysSetTxt()))
            {
                // GetPipeSysSetTxt trims, so a filter word of only spaces counts as empty here.
                if (isTipMsg)
                {
                    HYMessageBox.Show("请输入管道系统过滤字符.");
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// 检查是否是正确的数值(3D方向批注范围1~3的整数值)
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CheckNumber(HYTextBox textBox)
        {        
            //获取输入的字符
            string inChar = textBox.Text;
            //是否为空
            if (string.IsNullOrEmpty(inChar))
                return false;

            //是否为正整数
            int pos = 0;
            // TryParse accepts leading zeros and signs, so "02" passes as 2 and "2.5" or "abc"
            // fail. Only 1, 2 and 3 pass the range test that follows.
            if (!int.TryParse(inChar, out pos))
                return false;

            //是否在范围内
            if (pos <= 0 || pos > 3)
                return false;

            //刷新为无前导0的正整数
            textBox.Text = pos.ToString();

            // Rewriting the text means a passing check also normalizes the box, e.g. "03" becomes
            // "3".
            return true;
        }

        /// <summary>
        /// 确定
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void btnOk_Click(object o, EventArgs s)
        {
            // When validation fails, DialogResult is left unset, so the dialog stays open for
            // correction.
            if (CheckTextBoxData())
            {
                DialogResult = DialogResult.OK;
            }
        }

        /// <summary>
        /// 取消
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void btnCancel_Click(object o, EventArgs s)
        {
            DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// 选中是否使用特殊字符集滤管道
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void rbNotUseSetWord_CheckedChanged(object o, EventArgs s)
        {
            // Only rbNotUseSetWord has this handler, but toggling either radio button in the group
            // changes its Checked state, so the text box tracks rbUseSetWord either way.
            tbInputSetWord.Enabled = rbUseSetWord.Checked;
        }

        /// <summary>
        /// 跳出来直接移动
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void btnJumpFor(object o, EventArgs s)
        {
            // Abort gives the caller a third result, separate from OK and Cancel, for the "完成"
            // button.
            DialogResult = DialogResult.Abort;
        }
        #endregion

        #region 公共函数
        /// <summary>
        /// 获取窗体选择的生成区域
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public E_IsometricDrawingZone GetFormSelectDrawingZone()
        {
            //选中全部系统
            if (rbAllSys.Checked)
            {
                return E_IsometricDrawingZone.AllSys;
            }
            //选中按楼层生成
            else if (radioButton2.Checked)
            {
                return E_IsometricDrawingZone.Level;
            }
            //按框选范围生成
            else if (radioButton3.Checked)
            {
                // radioButton3 is the range option, and radioButton2 is the by-level option.
                return E_IsometricDrawingZone.SelectPart;
            }

            // Reached only when no zone button is checked.
            return E_IsometricDrawingZone.AllSys;
        }        

        /// <summary>
        /// 获取轴测图视图比例
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetSetCreatViewScale()
        {
            // Takes the part after the last ':' in the selected item, e.g. "1:75" gives 75. The
            // combo is a DropDownList, so the text is always one of the three listed items.
            return int.Parse(cbbSetViewScaleVlaue.Text.Split(':').Last());
        }

        /// <summary>
        /// 获取文字比例
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetDrawPipeTextSize()
        {
            // The box is disabled, so this returns the designer value "1:100" unchanged, as a
            // string.
            return tbTextScale.Text;
        }

        /// <summary>
        /// 获取轴测图XYZ比例
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public XYZ GetSetXYZAxisScale()
        {
            //返回设置的XYZ轴上的值
            return new XYZ(int.Parse(tbXScale.Text), int.Parse(tbYScale.Text), int.Parse(tbZScale.Text));
        }

        /// <summary>
        /// RB 是否使用过滤字符集
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CheckIsUseSetPipeWord()
        {
            return rbUseSetWord.Checked;
        }

        /// <summary>
        /// 获取输入的管道检索字符
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetPipeSysSetTxt()
        {
            return tbInputSetWord.Text.Trim();
        }

        #endregion

        #region 初始化控件
        protected override void Dispose(bool disposing)
        {
            // components is never assigned in InitializeComponent, so it stays null unless set
            // elsewhere.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls and attaches the Click, CheckedChanged, Load and FormClosing
        /// handlers that drive the logic above.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBoxBlackSide1 = new HYGroupBoxBlackSide();
            this.radioButton3 = new System.Windows.Forms.RadioButton();
            this.radioButton2 = new System.Windows.Forms.RadioButton();
            this.rbAllSys = new System.Windows.Forms.RadioButton();
            this.groupBoxBlackSide2 = new HYGroupBoxBlackSide();
            this.cbbSetViewScaleVlaue = new System.Windows.Forms.ComboBox();
            this.tbZScale = new WelviVio.Controls.HYTextBox();
            this.lblZ = new System.Windows.Forms.Label();
            this.tbYScale = new WelviVio.Controls.HYTextBox();
            this.lblY = new System.Windows.Forms.Label();
            this.tbXScale = new WelviVio.Controls.HYTextBox();
            this.lblX = new System.Windows.Forms.Label();
            this.lblAuxScale = new System.Windows.Forms.Label();
            this.tbTextScale = new System.Windows.Forms.TextBox();
            this.lblText = new System.Windows.Forms.Label();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnWalk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.groupBoxBlackSide3 = new HYGroupBoxBlackSide();
            this.tbInputSetWord = new HYTextBox();
            this.rbUseSetWord = new System.Windows.Forms.RadioButton();
            this.rbNotUseSetWord = new System.Windows.Forms.RadioButton();
            this.groupBoxBlackSide1.SuspendLayout();
            this.groupBoxBlackSide2.SuspendLayout();
            this.groupBoxBlackSide3.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBoxBlackSide1
            // 
            this.groupBoxBlackSide1.Controls.Add(this.radioButton3);
            this.groupBoxBlackSide1.Controls.Add(this.radioButton2);
            this.groupBoxBlackSide1.Controls.Add(this.rbAllSys);
            this.groupBoxBlackSide1.Location = new System.Drawing.Point(3, 4);
            this.groupBoxBlackSide1.Name = "groupBoxBlackSide1";
            this.groupBoxBlackSide1.Size = new System.Drawing.Size(194, 48);
            this.groupBoxBlackSide1.TabIndex = 0;
            this.groupBoxBlackSide1.TabStop = false;
            this.groupBoxBlackSide1.Text = "等轴测图生成区域：";
            // 
            // radioButton3
            // 
            this.radioButton3.AutoSize = true;
            this.radioButton3.Location = new System.Drawing.Point(136, 21);
            this.radioButton3.Name = "radioButton3";
            this.radioButton3.Size = new System.Drawing.Size(47, 16);
            this.radioButton3.TabIndex = 2;
            this.radioButton3.TabStop = true;
            this.radioButton3.Text = "范围";
            this.radioButton3.UseVisualStyleBackColor = true;
            // 
            // radioButton2
            // 
            this.radioButton2.AutoSize = true;
            this.radioButton2.Location = new System.Drawing.Point(72, 21);
            this.radioButton2.Name = "radioButton2";
            this.radioButton2.Size = new System.Drawing.Size(59, 16);
            this.radioButton2.TabIndex = 1;
            this.radioButton2.TabStop = true;
            this.radioButton2.Text = "按楼层";
            this.radioButton2.UseVisualStyleBackColor = true;
            // 
            // rbAllSys
            // 
            this.rbAllSys.AutoSize = true;
            this.rbAllSys.Location = new System.Drawing.Point(10, 21);
            this.rbAllSys.Name = "rbAllSys";
            this.rbAllSys.Size = new System.Drawing.Size(59, 16);
            this.rbAllSys.TabIndex = 0;
            this.rbAllSys.TabStop = true;
            this.rbAllSys.Text = "全系统";
            this.rbAllSys.UseVisualStyleBackColor = true;
            // 
            // groupBoxBlackSide2
            // 
            this.groupBoxBlackSide2.Controls.Add(this.cbbSetViewScaleVlaue);
            this.groupBoxBlackSide2.Controls.Add(this.tbZScale);
            this.groupBoxBlackSide2.Controls.Add(this.lblZ);
            this.groupBoxBlackSide2.Controls.Add(this.tbYScale);
            this.groupBoxBlackSide2.Controls.Add(this.lblY);
            this.groupBoxBlackSide2.Controls.Add(this.tbXScale);
            this.groupBoxBlackSide2.Controls.Add(this.lblX);
            this.groupBoxBlackSide2.Controls.Add(this.lblAuxScale);
            this.groupBoxBlackSide2.Controls.Add(this.tbTextScale);
            this.groupBoxBlackSide2.Controls.Add(this.lblText);
            this.groupBoxBlackSide2.Location = new System.Drawing.Point(3, 133);
            this.groupBoxBlackSide2.Name = "groupBoxBlackSide2";
            this.groupBoxBlackSide2.Size = new System.Drawing.Size(194, 98);
            this.groupBoxBlackSide2.TabIndex = 1;
            this.groupBoxBlackSide2.TabStop = false;
            this.groupBoxBlackSide2.Text = "比例：";
            // 
            // cbbSetViewScaleVlaue
            // 
            this.cbbSetViewScaleVlaue.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbbSetViewScaleVlaue.FormattingEnabled = true;
            this.cbbSetViewScaleVlaue.Items.AddRange(new object[] {
            "1:50",
            "1:75",
            "1:100"});
            this.cbbSetViewScaleVlaue.Location = new System.Drawing.Point(66, 39);
            this.cbbSetViewScaleVlaue.Name = "cbbSetViewScaleVlaue";
            this.cbbSetViewScaleVlaue.Size = new System.Drawing.Size(65, 20);
            this.cbbSetViewScaleVlaue.TabIndex = 10;
            // 
            // tbZScale
            // 
            this.tbZScale.DecimalPlaces = -1;
            this.tbZScale.Efficacious = -1;
            this.tbZScale.ImeMode = System.Windows.Forms.ImeMode.Disable;
            this.tbZScale.IsEmpty = false;
            this.tbZScale.IsInputMinus = false;
            this.tbZScale.IsInputPlus = false;
            this.tbZScale.IsInt = WelviVio.Controls.NumberType.Int;
            this.tbZScale.IsNumber = WelviVio.Controls.InputSelection.Decimal;
            this.tbZScale.IsPositive = WelviVio.Controls.SymbolSelect.Negative;
            this.tbZScale.IsRecord = true;
            this.tbZScale.IsRemoveZero = false;
            this.tbZScale.Location = new System.Drawing.Point(128, 67);
            this.tbZScale.MostValue = new WelviVio.Controls.MostValue(0D, 0D);
            this.tbZScale.Name = "tbZScale";
            this.tbZScale.Prefix = "";
            this.tbZScale.Size = new System.Drawing.Size(24, 21);
            this.tbZScale.TabIndex = 9;
            this.tbZScale.Text = "1";
            // 
            // lblZ
            // 
            this.lblZ.AutoSize = true;
            this.lblZ.Location = new System.Drawing.Point(109, 71);
            this.lblZ.Name = "lblZ";
            this.lblZ.Size = new System.Drawing.Size(23, 12);
            this.lblZ.TabIndex = 8;
            this.lblZ.Text = "Z：";
            // 
            // tbYScale
            // 
            this.tbYScale.DecimalPlaces = -1;
            this.tbYScale.Efficacious = -1;
            this.tbYScale.ImeMode = System.Windows.Forms.ImeMode.Disable;
            this.tbYScale.IsEmpty = false;
            this.tbYScale.IsInputMinus = false;
            this.tbYScale.IsInputPlus = false;
            this.tbYScale.IsInt = WelviVio.Controls.NumberType.Int;
            this.tbYScale.IsNumber = WelviVio.Controls.InputSelection.Decimal;
            this.tbYScale.IsPositive = WelviVio.Controls.SymbolSelect.Negative;
            this.tbYScale.IsRecord = true;
            this.tbYScale.IsRemoveZero = false;
            this.tbYScale.Location = new System.Drawing.Point(78, 67);
            this.tbYScale.MostValue = new WelviVio.Controls.MostValue(0D, 0D);
            this.tbYScale.Name = "tbYScale";
            this.tbYScale.Prefix = "";
            this.tbYScale.Size = new System.Drawing.Size(24, 21);
            this.tbYScale.TabIndex = 7;
            this.tbYScale.Text = "1";
            // 
            // lblY
            // 
            this.lblY.AutoSize = true;
            this.lblY.Location = new System.Drawing.Point(59, 71);
            this.lblY.Name = "lblY";
            this.lblY.Size = new System.Drawing.Size(23, 12);
            this.lblY.TabIndex = 6;
            this.lblY.Text = "Y：";
            // 
            // tbXScale
            // 
            this.tbXScale.DecimalPlaces = -1;
            this.tbXScale.Efficacious = -1;
            this.tbXScale.ImeMode = System.Windows.Forms.ImeMode.Disable;
            this.tbXScale.IsEmpty = false;
            this.tbXScale.IsInputMinus = false;
            this.tbXScale.IsInputPlus = false;
            this.tbXScale.IsInt = WelviVio.Controls.NumberType.Int;
            this.tbXScale.IsNumber = WelviVio.Controls.InputSelection.Decimal;
            this.tbXScale.IsPositive = WelviVio.Controls.SymbolSelect.Negative;
            this.tbXScale.IsRecord = true;
            this.tbXScale.IsRemoveZero = false;
            this.tbXScale.Location = new System.Drawing.Point(30, 67);
            this.tbXScale.MostValue = new WelviVio.Controls.MostValue(0D, 0D);
            this.tbXScale.Name = "tbXScale";
            this.tbXScale.Prefix = "";
            this.tbXScale.Size = new System.Drawing.Size(24, 21);
            this.tbXScale.TabIndex = 5;
            this.tbXScale.Text = "1";
            // 
            // lblX
            // 
            this.lblX.AutoSize = true;
            this.lblX.Location = new System.Drawing.Point(11, 71);
            this.lblX.Name = "lblX";
            this.lblX.Size = new System.Drawing.Size(23, 12);
            this.lblX.TabIndex = 4;
            this.lblX.Text = "X：";
            // 
            // lblAuxScale
            // 
            this.lblAuxScale.AutoSize = true;
            this.lblAuxScale.Location = new System.Drawing.Point(5, 43);
            this.lblAuxScale.Name = "lblAuxScale";
            this.lblAuxScale.Size = new System.Drawing.Size(65, 12);
            this.lblAuxScale.TabIndex = 2;
            this.lblAuxScale.Text = "字辅助比例";
            // 
            // tbTextScale
            // 
            this.tbTextScale.Enabled = false;
            this.tbTextScale.Location = new System.Drawing.Point(66, 13);
            this.tbTextScale.Name = "tbTextScale";
            this.tbTextScale.Size = new System.Drawing.Size(65, 21);
            this.tbTextScale.TabIndex = 1;
            this.tbTextScale.Text = "1:100";
            // 
            // lblText
            // 
            this.lblText.AutoSize = true;
            this.lblText.Location = new System.Drawing.Point(28, 17);
            this.lblText.Name = "lblText";
            this.lblText.Size = new System.Drawing.Size(41, 12);
            this.lblText.TabIndex = 0;
            this.lblText.Text = "文字";
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(3, 247);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(69, 23);
            this.btnOk.TabIndex = 2;
            this.btnOk.Text = "确定(&Y)";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnWalk
            // 
            this.btnWalk.Location = new System.Drawing.Point(81, 247);
            this.btnWalk.Name = "btnWalk";
            this.btnWalk.Size = new System.Drawing.Size(56, 23);
            this.btnWalk.TabIndex = 3;
            this.btnWalk.Text = "完成";
            this.btnWalk.UseVisualStyleBackColor = true;
            this.btnWalk.Click += new System.EventHandler(this.btnJumpFor);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(141, 247);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(56, 23);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "取消(&C)";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // groupBoxBlackSide3
            // 
            this.groupBoxBlackSide3.Controls.Add(this.tbInputSetWord);
            this.groupBoxBlackSide3.Controls.Add(this.rbUseSetWord);
            this.groupBoxBlackSide3.Controls.Add(this.rbNotUseSetWord);
            this.groupBoxBlackSide3.Location = new System.Drawing.Point(3, 58);
            this.groupBoxBlackSide3.Name = "groupBoxBlackSide3";
            this.groupBoxBlackSide3.Size = new System.Drawing.Size(194, 69);
            this.groupBoxBlackSide3.TabIndex = 5;
            this.groupBoxBlackSide3.TabStop = false;
            this.groupBoxBlackSide3.Text = "管道检索方式：";
            // 
            // tbInputSetWord
            // 
            this.tbInputSetWord.DecimalPlaces = -1;
            this.tbInputSetWord.Efficacious = -1;
            this.tbInputSetWord.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.tbInputSetWord.IsEmpty = true;
            this.tbInputSetWord.IsInputMinus = true;
            this.tbInputSetWord.IsInputPlus = false;
            this.tbInputSetWord.IsInt = WelviVio.Controls.NumberType.No;
            this.tbInputSetWord.IsNumber = WelviVio.Controls.InputSelection.No;
            this.tbInputSetWord.IsPositive = WelviVio.Controls.SymbolSelect.No;
            this.tbInputSetWord.IsRecord = false;
            this.tbInputSetWord.IsRemoveZero = false;
            this.tbInputSetWord.Location = new System.Drawing.Point(88, 42);
            this.tbInputSetWord.MostValue = new WelviVio.Controls.MostValue(0D, 0D);
            this.tbInputSetWord.Name = "tbInputSetWord";
            this.tbInputSetWord.Prefix = null;
            this.tbInputSetWord.Size = new System.Drawing.Size(74, 21);
            this.tbInputSetWord.TabIndex = 2;
            // 
            // rbUseSetWord
            // 
            this.rbUseSetWord.AutoSize = true;
            this.rbUseSetWord.Location = new System.Drawing.Point(13, 44);
            this.rbUseSetWord.Name = "rbUseSetWord";
            this.rbUseSetWord.Size = new System.Drawing.Size(83, 16);
            this.rbUseSetWord.TabIndex = 1;
            this.rbUseSetWord.TabStop = true;
            this.rbUseSetWord.Text = "使用过滤管道";
            this.rbUseSetWord.UseVisualStyleBackColor = true;
            // 
            // rbNotUseSetWord
            // 
            this.rbNotUseSetWord.AutoSize = true;
            this.rbNotUseSetWord.Location = new System.Drawing.Point(13, 21);
            this.rbNotUseSetWord.Name = "rbNotUseSetWord";
            this.rbNotUseSetWord.Size = new System.Drawing.Size(71, 16);
            this.rbNotUseSetWord.TabIndex = 0;
            this.rbNotUseSetWord.TabStop = true;
            this.rbNotUseSetWord.Text = "系统缩写";
            this.rbNotUseSetWord.UseVisualStyleBackColor = true;
            this.rbNotUseSetWord.CheckedChanged += new System.EventHandler(this.rbNotUseSetWord_CheckedChanged);
            // 
            // IsometricDrawingForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(201, 279);
            this.Controls.Add(this.groupBoxBlackSide3);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnWalk);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.groupBoxBlackSide2);
            this.Controls.Add(this.groupBoxBlackSide1);
            this.Name = "IsometricDrawingForm";
            this.Text = "等轴测图生成";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form_FormClosing);
            this.Load += new System.EventHandler(this.Form_Load);
            this.groupBoxBlackSide1.ResumeLayout(false);
            this.groupBoxBlackSide1.PerformLayout();
            this.groupBoxBlackSide2.ResumeLayout(false);
            this.groupBoxBlackSide2.PerformLayout();
            this.groupBoxBlackSide3.ResumeLayout(false);
            this.groupBoxBlackSide3.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion

        private IContainer components = null;
        //生成区域
        private HYGroupBoxBlackSide groupBoxBlackSide1;
        private RadioButton radioButton3;
        private RadioButton radioButton2;
        /// <summary>
        /// The three zone buttons share groupBoxBlackSide1, so they are mutually exclusive.
        /// </summary>
        private RadioButton rbAllSys;
        //比例
        private HYGroupBoxBlackSide groupBoxBlackSide2;
        private HYTextBox tbZScale;
        private Label lblZ;
        private HYTextBox tbYScale;
        private Label lblY;
        /// <summary>
        /// The X, Y and Z boxes are configured as integer-only inputs, and CheckNumber further
        /// limits them to 1–3.
        /// </summary>
        private HYTextBox tbXScale;
        private Label lblX;
        private Label lblAuxScale;
        private System.Windows.Forms.TextBox tbTextScale;
        private Label lblText;

        private Button btnOk;
        private Button btnWalk;
        private Button btnCancel;

        //管道检索方式
        private HYGroupBoxBlackSide groupBoxBlackSide3;
        /// <summary>
        /// Enabled only while rbUseSetWord is checked, and read through GetPipeSysSetTxt.
        /// </summary>
        private HYTextBox tbInputSetWord;
        private RadioButton rbUseSetWord;
        private RadioButton rbNotUseSetWord;
        private System.Windows.Forms.ComboBox cbbSetViewScaleVlaue;
    }
}
