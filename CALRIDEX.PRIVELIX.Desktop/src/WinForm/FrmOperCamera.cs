/*
 * Captures still photos from a DirectShow video input. OnLoad lists the devices in the combo box.
 * OpenCamera stops any running source and starts the chosen one, whose frames arrive on a capture
 * thread. Each frame is cloned twice: one copy is kept in currentFrame under frameLock for
 * TakePhoto, and the other is posted to the PictureBox. Closing the form stops the capture thread
 * and waits for it to end.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using AForge.Video;
using AForge.Video.DirectShow;

namespace CALRIDEX.PRIVELIX.Desktop.WinForm
{
    /// <summary>
    /// 影像采集窗口：打开摄像头拍照，照片保存到指定目录
    /// </summary>
    public class FrmOperCamera : Form
    {
        private readonly string directory;
        /// <summary>
        /// Guards currentFrame between the capture thread, which replaces and disposes it, and
        /// TakePhoto on the UI thread, which saves it.
        /// </summary>
        private readonly object frameLock = new object();
        private FilterInfoCollection devices;
        private VideoCaptureDevice videoSource;
        private Bitmap currentFrame;

        private ComboBox cbbDevices;
        private PictureBox picVideo;
        private Button btnOpen;
        private Button btnPhoto;
        private Button btnClose;
        private Label lblInfo;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="directory">照片保存目录</param>
        public FrmOperCamera(string directory)
        {
            this.directory = directory;
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            cbbDevices = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Left = 10, Top = 10, Width = 300 };
            btnOpen = new Button { Text = "打开摄像头", Left = 320, Top = 9, Width = 90 };
            picVideo = new PictureBox { Left = 10, Top = 40, Width = 640, Height = 480, BorderStyle = BorderStyle.FixedSingle, SizeMode = PictureBoxSizeMode.Zoom };
            btnPhoto = new Button { Text = "拍照", Left = 460, Top = 530, Width = 90 };
            btnClose = new Button { Text = "关闭", Left = 560, Top = 530, Width = 90 };
            lblInfo = new Label { Left = 10, Top = 535, Width = 440 };

            btnOpen.Click += (sender, e) => OpenCamera();
            btnPhoto.Click += (sender, e) => TakePhoto();
            btnClose.Click += (sender, e) => Close();

            Text = "影像采集";
            ClientSize = new Size(660, 565);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            Controls.AddRange(new Control[] { cbbDevices, btnOpen, picVideo, btnPhoto, btnClose, lblInfo });
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            devices = new FilterInfoCollection(FilterCategory.VideoInputDevice);
            foreach (FilterInfo device in devices)
            {
                cbbDevices.Items.Add(device.Name);
            }
            if (devices.Count == 0)
            {
                lblInfo.Text = "未检测到摄像头";
                btnOpen.Enabled = false;
                btnPhoto.Enabled = false;
                return;
            }
            // Preselects the first device so the open button works without making a choice first.
            cbbDevices.SelectedIndex = 0;
        }

        /// <summary>
        /// 打开选中的摄像头
        /// </summary>
        private void OpenCamera()
        {
            if (cbbDevices.SelectedIndex < 0)
            {
                return;
            }
            // A running source is stopped first, so switching devices never leaves two capture
            // threads delivering frames.
            CloseCamera();
            // Combo box indices match device indices because the names were added in the same
            // order.
            videoSource = new VideoCaptureDevice(devices[cbbDevices.SelectedIndex].MonikerString);
            videoSource.NewFrame += VideoSource_NewFrame;
            videoSource.VideoSourceError += (sender, e) => ShowInfo("摄像头错误：" + e.Description);
            videoSource.Start();
        }

        /// <summary>
        /// 新画面：保留一份副本用于拍照，并显示
        /// </summary>
        private void VideoSource_NewFrame(object sender, NewFrameEventArgs eventArgs)
        {
            // Two independent clones, so the kept frame and the displayed image are disposed
            // separately and never share a bitmap.
            Bitmap frame = (Bitmap)eventArgs.Frame.Clone();
            Bitmap shown = (Bitmap)frame.Clone();
            lock (frameLock)
            {
                if (currentFrame != null)
                {
                    currentFrame.Dispose();
                }
                currentFrame = frame;
            }
            // BeginInvoke posts without waiting; a blocking Invoke could deadlock against
            // WaitForStop while the UI thread is closing the camera. The replaced image is
            // disposed only after the PictureBox has switched to the new one.
            picVideo.BeginInvoke(new Action(() =>
            {
                Image old = picVideo.Image;
                picVideo.Image = shown;
                if (old != null)
                {
                    old.Dispose();
                }
            }));
        }

        /// <summary>
        /// 拍照：当前画面保存为 jpg
        /// </summary>
        private void TakePhoto()
        {
            // The timestamp includes milliseconds, so shots taken in quick succession get distinct
            // file names.
            string fileName = Path.Combine(directory, "IMG_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".jpg");
            lock (frameLock)
            {
                if (currentFrame == null)
                {
                    ShowInfo("没有摄像头画面");
                    return;
                }
                // The frame is saved while the lock is held, so the capture thread cannot dispose
                // this bitmap mid-save.
                currentFrame.Save(fileName, ImageFormat.Jpeg);
            }
            ShowInfo("已保存：" + Path.GetFileName(fileName));
        }

        private void ShowInfo(string text)
        {
            // VideoSourceError also calls this from the capture thread, which is why the text is
            // marshalled.
            if (lblInfo.InvokeRequired)
            {
                lblInfo.BeginInvoke(new Action(() => lblInfo.Text = text));
            }
            else
            {
                lblInfo.Text = text;
            }
        }

        private void CloseCamera()
        {
            if (videoSource != null)
            {
                // Unsubscribing first means no new frames are handled. WaitForStop blocks until
                // the capture thread ends, and clearing the field makes a second call do nothing.
                videoSource.NewFrame -= VideoSource_NewFrame;
                videoSource.SignalToStop();
                videoSource.WaitForStop();
                videoSource = null;
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Capture is stopped before the form and its controls close.
            CloseCamera();
            base.OnFormClosing(e);
        }
    }
}
