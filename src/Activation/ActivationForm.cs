using System;
using System.Drawing;
using System.Windows.Forms;

namespace Activation
{
	public partial class ActivationForm : Form
	{
		private LinkLabel homepageLink;
		private Label machineIdLabel;
		private Label machineIdCaptionLabel;
		private Button copyButton;
		private Label licenseCaptionLabel;
		private TextBox licenseTextBox;
		private Button activateButton;
		private TextBox instructionsTextBox;
		private LinkLabel contactLink;
		private Label contactLabel;

		/// <summary>
		/// Holds designer components; Dispose releases them only when disposing is true and the
		/// container was created.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(
			bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		public ActivationForm()
		{
			InitializeComponent();
		}

		private void ActivationForm_Load(
			object sender,
			EventArgs e)
		{
			// Replaces the designer placeholder text with the shared session value once the form
			// loads, so the copy button acts on that value.
			machineIdLabel.Text = ConfigLoader.Session.sb;
		}

		private void copyButton_Click(
			object sender,
			EventArgs e)
		{
			// Texts under 8 characters, such as an empty session value, are not copied: the
			// clipboard stays unchanged and no prompt appears.
			if (machineIdLabel.Text.Length < 8)
			{
				return;
			}
			Clipboard.SetText(machineIdLabel.Text);
			MessageBox.Show("已经复制12位唯一标识\n下一步请访问优酷授权页面。", "操作提示", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Asterisk);
		}

		private void activateButton_Click(
			object sender,
			EventArgs e)
		{
			// Trimming first lets a pasted key with surrounding spaces or newlines pass the exact
			// 66-character check; any other length returns silently.
			string text = licenseTextBox.Text.Trim();
			if (text == "" || text.Length != 66)
			{
				return;
			}
			// After the key is stored the form closes and the application exits, so the key is
			// only picked up on the next start.
			MachineIdentity machineIdentity = new MachineIdentity();
			machineIdentity.StoreLicenseKey(text);
			MessageBox.Show("授权成功,软件将退出！\n请重新启动软件！", "信息提示！", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			Close();
			Application.Exit();
		}

		private void homepageLink_LinkClicked(
			object sender,
			LinkLabelLinkClickedEventArgs e)
		{
			System.Diagnostics.Process.Start("http://www.zenvotia.cn/cmt/");
		}

		private void instructionsTextBox_TextChanged(
			object sender,
			EventArgs e)
		{
		}

		private void contactLink_LinkClicked(
			object sender,
			LinkLabelLinkClickedEventArgs e)
		{
			// Any failure to start the process is swallowed, so a failed launch leaves the form
			// open.
			try
			{
				System.Diagnostics.Process.Start("http://at.alicdn.com/t/font_besaagjg97br30d9.js");
			}
			catch
			{
			}
		}

		/// <summary>
		/// Creates and places the controls between SuspendLayout and ResumeLayout so layout runs
		/// once, and wires every handler, including the Load handler that fills the identifier
		/// label.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager componentResourceManager = new System.ComponentModel.ComponentResourceManager(typeof(ActivationForm));
			homepageLink = new LinkLabel();
			machineIdLabel = new Label();
			machineIdCaptionLabel = new Label();
			copyButton = new Button();
			licenseCaptionLabel = new Label();
			licenseTextBox = new TextBox();
			activateButton = new Button();
			instructionsTextBox = new TextBox();
			contactLink = new LinkLabel();
			contactLabel = new Label();
			base.SuspendLayout();
			homepageLink.AutoSize = true;
			homepageLink.LinkBehavior = LinkBehavior.HoverUnderline;
			homepageLink.Location = new System.Drawing.Point(78, 215);
			homepageLink.Name = "homepageLink";
			homepageLink.Size = new System.Drawing.Size(167, 12);
			homepageLink.TabIndex = 7;
			homepageLink.TabStop = true;
			homepageLink.Text = "type.kandian.com/_app/fontello/";
			homepageLink.LinkClicked += new LinkLabelLinkClickedEventHandler(homepageLink_LinkClicked);
			machineIdLabel.AutoSize = true;
			machineIdLabel.Font = new System.Drawing.Font(StringDecoder.Decode("安乒"), 9f, FontStyle.Regular, GraphicsUnit.Point, 134);
			machineIdLabel.ForeColor = Color.Red;
			machineIdLabel.Location = new System.Drawing.Point(93, 156);
			machineIdLabel.Name = "machineIdLabel";
			machineIdLabel.Size = new System.Drawing.Size(41, 12);
			machineIdLabel.TabIndex = 13;
			machineIdLabel.Text = "label8";
			machineIdCaptionLabel.AutoSize = true;
			machineIdCaptionLabel.Font = new System.Drawing.Font(StringDecoder.Decode("安乒"), 9f, FontStyle.Regular, GraphicsUnit.Point, 134);
			machineIdCaptionLabel.Location = new System.Drawing.Point(19, 156);
			machineIdCaptionLabel.Name = "machineIdCaptionLabel";
			machineIdCaptionLabel.Size = new System.Drawing.Size(71, 12);
			machineIdCaptionLabel.TabIndex = 12;
			machineIdCaptionLabel.Text = StringDecoder.Decode("悮瞁放啫簃Ի");
			copyButton.Location = new System.Drawing.Point(285, 151);
			copyButton.Name = "copyButton";
			copyButton.Size = new System.Drawing.Size(57, 23);
			copyButton.TabIndex = 14;
			copyButton.Text = StringDecoder.Decode("夏匷");
			copyButton.UseVisualStyleBackColor = true;
			copyButton.Click += new EventHandler(copyButton_Click);
			licenseCaptionLabel.AutoSize = true;
			licenseCaptionLabel.Font = new System.Drawing.Font(StringDecoder.Decode("安乒"), 9f, FontStyle.Regular, GraphicsUnit.Point, 134);
			licenseCaptionLabel.Location = new System.Drawing.Point(27, 189);
			licenseCaptionLabel.Name = "licenseCaptionLabel";
			licenseCaptionLabel.Size = new System.Drawing.Size(47, 12);
			licenseCaptionLabel.TabIndex = 12;
			licenseCaptionLabel.Text = StringDecoder.Decode("泬傏稃̻");
			licenseTextBox.Location = new System.Drawing.Point(80, 180);
			licenseTextBox.Name = "licenseTextBox";
			licenseTextBox.Size = new System.Drawing.Size(199, 21);
			licenseTextBox.TabIndex = 15;
			activateButton.Location = new System.Drawing.Point(285, 180);
			activateButton.Name = "activateButton";
			activateButton.Size = new System.Drawing.Size(57, 23);
			activateButton.TabIndex = 16;
			activateButton.Text = StringDecoder.Decode("泪傍");
			activateButton.UseVisualStyleBackColor = true;
			activateButton.Click += new EventHandler(activateButton_Click);
			instructionsTextBox.Location = new System.Drawing.Point(29, 12);
			instructionsTextBox.Multiline = true;
			instructionsTextBox.Name = "instructionsTextBox";
			instructionsTextBox.ScrollBars = ScrollBars.Horizontal;
			instructionsTextBox.Size = new System.Drawing.Size(313, 133);
			instructionsTextBox.TabIndex = 17;
			instructionsTextBox.Text = "1、请发送“唯一标识”给卖家\n2、将卖家回复的“授权码”粘贴入到下方激活即可！\n 说明：请先况点击辅助工具内的“修改视频和评论库 ”按钮，\n       观察是否已经变为自定义视频库，如果“一键设置 ”内\n       的视频wID是优酷其他账号的，根本无法操作世界评论。";
			instructionsTextBox.TextChanged += new EventHandler(instructionsTextBox_TextChanged);
			contactLink.AutoSize = true;
			contactLink.Location = new System.Drawing.Point(169, 109);
			contactLink.Name = "contactLink";
			contactLink.Size = new System.Drawing.Size(119, 12);
			contactLink.TabIndex = 18;
			contactLink.TabStop = true;
			contactLink.Text = "http://im.dingtalk.com/";
			contactLink.LinkClicked += new LinkLabelLinkClickedEventHandler(contactLink_LinkClicked);
			contactLabel.AutoSize = true;
			contactLabel.Location = new System.Drawing.Point(50, 109);
			contactLabel.Name = "contactLabel";
			contactLabel.Size = new System.Drawing.Size(113, 12);
			contactLabel.TabIndex = 19;
			contactLabel.Text = StringDecoder.Decode("佶琠觳攈ײַ転迂岚睐");
			base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 12f);
			base.AutoScaleMode = AutoScaleMode.Font;
			base.ClientSize = new System.Drawing.Size(366, 238);
			base.Controls.Add(contactLabel);
			base.Controls.Add(contactLink);
			base.Controls.Add(instructionsTextBox);
			base.Controls.Add(activateButton);
			base.Controls.Add(licenseTextBox);
			base.Controls.Add(copyButton);
			base.Controls.Add(machineIdLabel);
			base.Controls.Add(licenseCaptionLabel);
			base.Controls.Add(machineIdCaptionLabel);
			base.Controls.Add(homepageLink);
			base.Icon = (System.Drawing.Icon)componentResourceManager.GetObject("$Icon");
			base.Name = "ActivationForm";
			Text = "优酷";
			Load += new EventHandler(ActivationForm_Load);
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
