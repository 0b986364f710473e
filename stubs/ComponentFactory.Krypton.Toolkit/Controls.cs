// Stand-in for the Krypton toolkit's controls (ComponentFactory.Krypton.Toolkit). Each control
// derives from its Windows Forms counterpart, so designer code and the usual Control members work;
// only the Krypton members that SAS and WordCompare call are added.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ComponentFactory.Krypton.Toolkit
{
    public enum LabelStyle
    {
        NormalControl,
        TitleControl
    }

    public enum PaletteButtonStyle
    {
        Standalone
    }

    // The callers cast their value (40) from an int.
    public enum PaletteBackStyle
    {
    }

    /// <summary>
    /// The Values of a Krypton control: its text is the control's Text.
    /// </summary>
    public class ContentValues
    {
        private readonly Control owner;

        internal ContentValues(Control owner)
        {
            this.owner = owner;
        }

        public string Text
        {
            get { return owner.Text; }
            set { owner.Text = value; }
        }

        public string Heading
        {
            get { return owner.Text; }
            set { owner.Text = value; }
        }

        /// <summary>The image of a button.</summary>
        public Image Image
        {
            // In this stub the getter and setter cast the owner to ButtonBase, so a KryptonLabel's
            // Values.Image throws InvalidCastException, unlike Krypton, where a label's Values
            // also carry an image.
            get { return ((ButtonBase)owner).Image; }
            set { ((ButtonBase)owner).Image = value; }
        }
    }

    public class KryptonForm : Form
    {
    }

    public class KryptonLabel : Label
    {
        private LabelStyle labelStyle = LabelStyle.NormalControl;

        public KryptonLabel()
        {
            AutoSize = true;
            Values = new ContentValues(this);
        }

        public ContentValues Values { get; }

        public LabelStyle LabelStyle
        {
            get { return labelStyle; }
            set
            {
                labelStyle = value;
                Font = value == LabelStyle.TitleControl ? new Font(Control.DefaultFont.FontFamily, 12F, FontStyle.Bold) : Control.DefaultFont;
            }
        }
    }

    public class KryptonButton : Button
    {
        public KryptonButton()
        {
            Values = new ContentValues(this);
        }

        public ContentValues Values { get; }
    }

    public class KryptonRadioButton : RadioButton
    {
        public KryptonRadioButton()
        {
            AutoSize = true;
            Values = new ContentValues(this);
        }

        public ContentValues Values { get; }
    }

    public class KryptonCheckBox : CheckBox
    {
        public KryptonCheckBox()
        {
            AutoSize = true;
            Values = new ContentValues(this);
        }

        public ContentValues Values { get; }
    }

    public class KryptonRichTextBox : RichTextBox
    {
    }

    public class KryptonPanel : Panel, ISupportInitialize
    {
        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }

    public class KryptonGroupBox : GroupBox, ISupportInitialize
    {
        public KryptonGroupBox()
        {
            Values = new ContentValues(this);
            Panel = new KryptonPanel { Dock = DockStyle.Fill };
            Controls.Add(Panel);
        }

        public ContentValues Values { get; }

        /// <summary>
        /// The inner panel that holds the group's controls.
        /// </summary>
        public KryptonPanel Panel { get; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }

    /// <summary>
    /// A small button at the right edge of a KryptonTextBox; a click on it raises Click.
    /// </summary>
    public class ButtonSpecAny : Component
    {
        internal readonly Button Button = new Button { Dock = DockStyle.Right, Width = 26, Cursor = Cursors.Default, TabStop = false };

        public ButtonSpecAny()
        {
            Button.Click += (sender, e) => Click?.Invoke(this, e);
        }

        public event EventHandler Click;

        public PaletteButtonStyle Style { get; set; }

        public string UniqueName { get; set; }

        public string Text
        {
            get { return Button.Text; }
            set { Button.Text = value; }
        }

        public Image Image
        {
            get { return Button.Image; }
            set { Button.Image = value; }
        }
    }

    public class KryptonTextBox : TextBox
    {
        public KryptonTextBox()
        {
            ButtonSpecs = new ButtonSpecCollection(this);
        }

        public ButtonSpecCollection ButtonSpecs { get; }

        public class ButtonSpecCollection
        {
            private readonly KryptonTextBox owner;

            internal ButtonSpecCollection(KryptonTextBox owner)
            {
                this.owner = owner;
            }

            public void AddRange(ButtonSpecAny[] specs)
            {
                foreach (ButtonSpecAny spec in specs)
                {
                    owner.Controls.Add(spec.Button);
                }
            }
        }
    }

    public class KryptonDataGridView : DataGridView
    {
        public KryptonDataGridView()
        {
            StateCommon = new GridStyles(this);
        }

        public GridStyles StateCommon { get; }

        public class GridStyles
        {
            internal GridStyles(DataGridView owner)
            {
                Background = new GridBackground(owner);
            }

            public GridBackground Background { get; }

            /// <summary>
            /// This stub stores BackStyle and never applies it, unlike Krypton, where the grid's
            /// background style changes how its background is drawn.
            /// </summary>
            public PaletteBackStyle BackStyle { get; set; }
        }

        public class GridBackground
        {
            private readonly DataGridView owner;

            internal GridBackground(DataGridView owner)
            {
                this.owner = owner;
            }

            public Color Color1
            {
                get { return owner.BackgroundColor; }
                set { owner.BackgroundColor = value; }
            }
        }
    }

    public static class KryptonMessageBox
    {
        /// <summary>
        /// This stub shows the standard Windows Forms MessageBox, unlike Krypton, whose
        /// KryptonMessageBox draws its own dialog in the Krypton palette.
        /// </summary>
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(text, caption, buttons, icon);
        }
    }
}
