/*
 * A reusable modal dialog that stands in for the standard message box. Each Show overload sets the
 * label text, caption and icon, then calls PositionButtons to build the button row, then
 * SizeDialog to widen the form to fit, and finally ShowDialog to return the DialogResult of the
 * button pressed. The order matters: PositionButtons reads the label width and icon and sets Count
 * and BtnOffset, which SizeDialog then reads. Buttons from a previous Show are kept in col and
 * disposed on the next call, so one instance can be shown many times. The icon is not a control;
 * it is painted at (13,13) on every Paint.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace ConvRegToInf
{
public class MessageBoxDlg : System.Windows.Forms.Form
{
  private System.Windows.Forms.Label label1;

  private System.Drawing.Icon icon = null;

  /// <summary>
  /// Required designer variable.
  /// </summary>
  private System.ComponentModel.Container components = null;

  /// <summary>
  /// Counter for the number of buttons
  /// </summary>
  private int Count = 0;

  /// <summary>
  /// Left margin of the first button. PositionButtons recomputes it on each call, and SizeDialog
  /// reuses it as both the left and the right margin.
  /// </summary>
  private int BtnOffset = 20;

  /// <summary>
  /// Holds the buttons currently on the form; three slots cover the largest button set any case
  /// creates, and slots from Count upward are null.
  /// </summary>
  private System.Windows.Forms.Control[] col = new Control[3];

  public MessageBoxDlg()
  {
    //
    // Required for Windows Form Designer support
    //
    InitializeComponent();
  }

  /// <summary>
  /// Clean up any resources being used.
  /// </summary>
  protected override void Dispose( bool disposing )
  {
    // Buttons added to Controls are not in components; they are disposed along with the form's
    // child controls by the base call.
    if( disposing )
    {
      if(components != null)
        components.Dispose();
    }
    base.Dispose( disposing );
  }

  #region Windows Form Designer generated code
  /// <summary>
  /// Required method for Designer support - do not modify
  /// the contents of this method with the code editor.
  /// </summary>
  private void InitializeComponent()
  {
      this.label1 = new System.Windows.Forms.Label();
      this.SuspendLayout();
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(56, 24);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(0, 16);
      this.label1.TabIndex = 1;
      // 
      // MessageBoxDlg
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.ClientSize = new System.Drawing.Size(292, 96);
      this.Controls.Add(this.label1);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "MessageBoxDlg";
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.TopMost = true;
      this.Paint += new System.Windows.Forms.PaintEventHandler(this.dialog_Paint);
      this.ResumeLayout(false);

    }
  #endregion

  /// <summary>
  /// Draw icon on dialog
  /// </summary>
  private void dialog_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
  {
    // With no icon nothing is drawn, and SizeDialog has already moved the label to the left edge.
    if (icon != null)
      e.Graphics.DrawIcon(icon, 13, 13);
  }

  /// <summary>
  /// Create and position the correct buttons
  /// </summary>
  private void PositionButtons(MessageBoxButtons buttons)
  {
    string [] names = new String[3];
    DialogResult [] buttonIDs = new DialogResult[3];
    int DefaultButton = -1;       // Which button is the default
    int CancelButton = -1;        // Which button is the cancel button

    // Buttons from an earlier Show are removed and disposed first. Count still holds the earlier
    // number here, so this must run before the switch overwrites it.
    for (int i=0;i<Count;i++)
    {
      Controls.Remove(col[i]);
      col[i].Dispose();
      col[i] = null;
    }

    // Each case fills names and buttonIDs in left-to-right order, and DefaultButton and
    // CancelButton are indexes into that order.
    switch (buttons)
    {
      case MessageBoxButtons.AbortRetryIgnore :
        names[0]     = "Abort";
        names[1]     = "Retry";
        names[2]     = "Ignore";
        buttonIDs[0] = DialogResult.Abort;
        buttonIDs[1] = DialogResult.Retry;
        buttonIDs[2] = DialogResult.Ignore;
  
        Count        = 3;

        DefaultButton = 1;
        CancelButton  = 0;
        break;
      case MessageBoxButtons.OK :
        names[0]     = "OK";
        buttonIDs[0] = DialogResult.OK;

        Count        = 1;

        DefaultButton = 0;
        CancelButton  = 0;
        break;
      case MessageBoxButtons.OKCancel :
        names[0]     = "OK";
        names[1]     = "Cancel";
        buttonIDs[0] = DialogResult.OK;
        buttonIDs[1] = DialogResult.Cancel;

        Count        = 2;

        DefaultButton = 0;
        CancelButton  = 1;
        break;
      case MessageBoxButtons.RetryCancel :
        names[0]     = "Retry";
        names[1]     = "Cancel";
        buttonIDs[0] = DialogResult.Retry;
        buttonIDs[1] = DialogResult.Cancel;

        Count        = 2;

        DefaultButton = 0;
        CancelButton  = 1;
        break;
      case MessageBoxButtons.YesNo :
        names[0]     = "Yes";
        names[1]     = "No";
        buttonIDs[0] = DialogResult.Yes;
        buttonIDs[1] = DialogResult.No;

        Count        = 2;

        DefaultButton = 0;
        CancelButton  = 1;
        break;
      case MessageBoxButtons.YesNoCancel :
        names[0]     = "Yes";
        names[1]     = "No";
        names[2]     = "Cancel";
        buttonIDs[0] = DialogResult.Yes;
        buttonIDs[1] = DialogResult.No;
        buttonIDs[2] = DialogResult.Cancel;

        Count        = 3;

        DefaultButton = 0;
        CancelButton  = 2;
        break;
    }

    // Width the message needs: 13-pixel margins on each side, plus 32 for the icon and a 10-pixel
    // gap when one is shown. For example, a 100-pixel label gives 126 without an icon and 168 with
    // one.
    int TextWidth = 13 + label1.Size.Width + 13;
    if (icon != null)
      TextWidth += 32 + 10;

    // Row width uses 75 per button and 4 between buttons; for example, three buttons give 225 + 8
    // = 233 before margins.
    int BtnSize = (Count * 75) + ((Count - 1) * 4);

    BtnOffset = 20;
    if (icon != null)
      BtnOffset = 40;

    BtnSize = BtnSize + (2 * BtnOffset);

    // Centers the row under wider text. For one OK button, no icon and a 200-pixel label:
    // TextWidth is 226 and BtnSize is 75 + 40 = 115, so BtnOffset becomes 20 + 55 = 75.
    if (BtnSize < TextWidth)
      BtnOffset = BtnOffset + ((TextWidth - BtnSize) / 2);

    for (int i=0;i<Count;i++)
    {

      System.Windows.Forms.Button btn = new System.Windows.Forms.Button();

      btn.Location = new System.Drawing.Point(BtnOffset + (80*i), 60);
      btn.Size = new System.Drawing.Size(75, 23);
      btn.Name = names[i];
      btn.TabIndex = i;
      btn.Text = names[i];
      btn.DialogResult = buttonIDs[i];

      Controls.Add(btn);
     
      // AcceptButton answers Enter and CancelButton answers Esc; for OK alone both are the same
      // button, so Esc also returns OK.
      if (i == DefaultButton)
        AcceptButton = btn;

      // The local CancelButton hides the form property, so this is needed to set the property.
      if (i == CancelButton)
        this.CancelButton = btn;

      col[i] = btn;
    }
  }

  private void SizeDialog()
  {
    // Size the dialog using the message text and the buttons shown
    int ButtonWidth  = BtnOffset + (Count * 75) + ((Count - 1) * 4);
    // Adds the same margin on the right. In the one-button example, 75 + 75 + 75 = 225, which is
    // less than TextWidth 226, so the text decides the width.
    ButtonWidth = ButtonWidth + BtnOffset;

    int TextWidth = 13 + label1.Size.Width + 13;
    int TextStart = 13;

    if (icon != null)
    {
      TextWidth = TextWidth + 32 + 10;
      // 55 is 13 + 32 + 10, which puts the text just right of the painted icon.
      TextStart = 55;
    }

    int MaxWidth = ButtonWidth;
    if (TextWidth > ButtonWidth)
      MaxWidth = TextWidth;

    // Only the width changes; the height stays the designer's 96, with buttons at y = 60.
    ClientSize = new Size(MaxWidth, ClientSize.Height);

    label1.Location = new System.Drawing.Point(TextStart, 24);

  }

  private void SelectIcon(MessageBoxIcon ic)
  {
    // Cleared first so that any value not listed below, such as None, shows no icon.
    icon = null;
    switch (ic)
    {
      case MessageBoxIcon.Information :
        icon = SystemIcons.Asterisk;
        break;
      case MessageBoxIcon.Error :
        icon = SystemIcons.Error;
        break;
      case MessageBoxIcon.Warning :
        icon = SystemIcons.Exclamation;
        break;
      case MessageBoxIcon.Question :
        icon = SystemIcons.Question;
        break;
    }
  }

  public DialogResult Show(string text)
  {
    label1.Text = text;
    // Overloads without an icon parameter clear the field, so an icon from an earlier Show on this
    // instance does not remain.
    icon = null;

    PositionButtons(MessageBoxButtons.OK);
    SizeDialog();

    // Blocks until a button sets DialogResult or the form is closed, then returns that result.
    return this.ShowDialog();
  }

  public DialogResult Show(IWin32Window owner, string text)
  {
    label1.Text = text;
    icon = null;

    PositionButtons(MessageBoxButtons.OK);
    SizeDialog();

    return this.ShowDialog(owner);
  }

  public DialogResult Show(string text, string caption)
  {
    label1.Text = text;
    this.Text = caption;
    icon = null;

    PositionButtons(MessageBoxButtons.OK);
    SizeDialog();

    return this.ShowDialog();
  }

  public DialogResult Show(IWin32Window owner, string text, string caption)
  {
    label1.Text = text;
    this.Text = caption;
    icon = null;

    PositionButtons(MessageBoxButtons.OK);
    SizeDialog();

    return this.ShowDialog(owner);
  }

  public DialogResult Show(string text, string caption, MessageBoxButtons buttons)
  {
    label1.Text = text;
    this.Text = caption;
    icon = null;

    PositionButtons(buttons);
    SizeDialog();

    return this.ShowDialog();
  }

  public DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons)
  {
    label1.Text = text;
    this.Text = caption;
    icon = null;

    PositionButtons(buttons);
    SizeDialog();

    return this.ShowDialog(owner);
  }

  public DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
  {
    label1.Text = text;
    this.Text = caption;
    // The parameter named icon hides the field; SelectIcon is what sets the field from it.
    SelectIcon(icon);

    PositionButtons(buttons);
    SizeDialog();

    return this.ShowDialog();
  }

  public DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
  {
    label1.Text = text;
    this.Text = caption;
    SelectIcon(icon);

    PositionButtons(buttons);
    SizeDialog();

    return this.ShowDialog(owner);
  }
}
}
