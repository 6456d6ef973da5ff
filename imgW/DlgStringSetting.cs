/*
 * A modal dialog, built entirely in code, for editing a PicString. The constructor copies an
 * existing PicString into controls placed in labelled rows. Each colour button keeps its chosen
 * colour in its own BackColor. GetFromDlg reads the controls back into a new PicString, so the
 * caller reads it after the dialog closes with OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace imgW
{
	/// <summary>
	/// Modal dialog that edits a text label's settings; GetFromDlg returns them as a new PicString.
	/// </summary>
	public class DlgStringSetting : Form
	{
		internal TextBox textStr = new TextBox();
		internal ComboBox comboFontFamily = new ComboBox();
		internal NumericUpDown numFontSize = new NumericUpDown();
		/// <summary>
		/// Each check box matches the styles entry at the same index.
		/// </summary>
		internal CheckBox[] checkStyles = new CheckBox[4];
		internal Button buttonForeColor = new Button();
		internal NumericUpDown numForeAlpha = new NumericUpDown();
		internal Button buttonBackColor = new Button();
		internal NumericUpDown numBackAlpha = new NumericUpDown();
		/// <summary>
		/// This order sets the order of the style check boxes and which flag each one sets.
		/// </summary>
		static readonly FontStyle[] styles = { FontStyle.Bold, FontStyle.Italic, FontStyle.Underline, FontStyle.Strikeout };

		public DlgStringSetting(Picture.PicString pics)
		{
			Text = "Text settings";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(420, 250);

			textStr.Text = pics.str;
			foreach (FontFamily ff in FontFamily.Families) {
				comboFontFamily.Items.Add(ff.Name);
			}
			// Setting Text keeps the stored family name even when it is not in the installed list.
			comboFontFamily.Text = pics.fontFamily;
			numFontSize.DecimalPlaces = 1;
			numFontSize.Maximum = 1000;
			// Value must fall within 0 to 1000, or the setter throws.
			numFontSize.Value = (decimal)pics.fontSize;
			FlowLayoutPanel stylePanel = new FlowLayoutPanel();
			stylePanel.Height = 26;
			for (int i = 0; i < styles.Length; i++) {
				checkStyles[i] = new CheckBox();
				checkStyles[i].Text = styles[i].ToString();
				checkStyles[i].AutoSize = true;
				// For example, Bold|Underline checks the first and third boxes.
				checkStyles[i].Checked = (pics.fontStyle & styles[i]) != 0;
				stylePanel.Controls.Add(checkStyles[i]);
			}
			buttonForeColor.BackColor = pics.foreColor;
			buttonBackColor.BackColor = pics.backColor;
			buttonForeColor.Click += ButtonColor_Click;
			buttonBackColor.Click += ButtonColor_Click;
			// Maximum is set before Value because the default maximum is 100, and an alpha such as
			// 200 would throw.
			numForeAlpha.Maximum = 255;
			numForeAlpha.Value = pics.foreAlpha;
			numBackAlpha.Maximum = 255;
			numBackAlpha.Value = pics.backAlpha;

			AddRow(0, "Text", textStr);
			AddRow(1, "Font", comboFontFamily);
			AddRow(2, "Size", numFontSize);
			AddRow(3, "Style", stylePanel);
			AddRow(4, "Fore color", buttonForeColor);
			AddRow(5, "Fore alpha", numForeAlpha);
			AddRow(6, "Back color", buttonBackColor);
			AddRow(7, "Back alpha", numBackAlpha);

			Button ok = new Button();
			ok.Text = "OK";
			ok.DialogResult = DialogResult.OK;
			ok.Location = new Point(250, 220);
			Button cancel = new Button();
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			cancel.Location = new Point(335, 220);
			Controls.Add(ok);
			Controls.Add(cancel);
			AcceptButton = ok;
			CancelButton = cancel;
		}

		void AddRow(int row, string text, Control c)
		{
			Label label = new Label();
			label.Text = text;
			// The label sits 3 pixels below its control, so row 2 puts the label at y=65 and the
			// control at 62.
			label.Location = new Point(10, 13 + row * 26);
			label.AutoSize = true;
			c.Location = new Point(100, 10 + row * 26);
			c.Width = 300;
			Controls.Add(label);
			Controls.Add(c);
		}

		void ButtonColor_Click(object sender, EventArgs e)
		{
			// Both colour buttons share this handler, and the sender tells them apart.
			Button b = (Button)sender;
			using (ColorDialog cd = new ColorDialog()) {
				cd.Color = b.BackColor;
				if (cd.ShowDialog(this) == DialogResult.OK) {
					b.BackColor = cd.Color;
				}
			}
		}

		public Picture.PicString GetFromDlg()
		{
			Picture.PicString pics = new Picture.PicString();
			pics.str = textStr.Text;
			pics.fontFamily = comboFontFamily.Text;
			pics.fontSize = (float)numFontSize.Value;
			// Starts at Regular (0) and ORs in each checked style.
			FontStyle fs = FontStyle.Regular;
			for (int i = 0; i < styles.Length; i++) {
				if (checkStyles[i].Checked) {
					fs |= styles[i];
				}
			}
			pics.fontStyle = fs;
			pics.SetColors(buttonForeColor.BackColor, (int)numForeAlpha.Value, buttonBackColor.BackColor, (int)numBackAlpha.Value);
			return pics;
		}
	}
}
