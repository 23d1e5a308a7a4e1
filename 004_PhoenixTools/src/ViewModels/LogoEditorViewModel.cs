using NLog;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ZenvoVo.Imaging;
using ZenvoVo.Core;

namespace PhoenixTools.ViewModels
{
    class LogoEditorViewModel : BaseViewModel
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// UpdateLogoByTag builds every logo at 384 pixels wide and at most 341 pixels high.
        /// </summary>
        private const int PhoenixLogoAbsWidth = 384;
        private const int PhoenixLogoMaxHeight = 341;

        /// <summary>
        /// Level is cast to byte when dithering, so it should stay within 0 to 255. 127 is roughly
        /// the middle of that range.
        /// </summary>
        private const byte DefaultLevel = 127;

        private string _mLogoPath;
        private bool _mIsInverted;
        private string _mSourceLogoPath;
        private BasePrintLogo _mLogo;
        private double _mLevel = DefaultLevel;
        private int _mDitherId;
        private bool _mIsAdvancedControlEnabled;

        /// <summary>
        /// Logo index.
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Get the path for the image associated to this logo.
        /// </summary>
        public string LogoPath
        {
            get
            {
                return _mLogoPath;
            }
            set
            {
                SetProperty(ref _mLogoPath, value);
            }
        }

        /// <summary>
        /// Logo ID attribute.
        /// </summary>
        public String LogoID { get; set; }

        /// <summary>
        /// Get or set a flag indicating that this logo is inverted.
        /// </summary>
        public bool IsInverted
        {
            get
            {
                return _mIsInverted;
            }
            set
            {
                SetProperty(ref _mIsInverted, value);
            }
        }

        /// <summary>
        /// Get or set the path of the original source image.
        /// </summary>
        public string SourceLogoPath
        {
            get
            {
                return _mSourceLogoPath;
            }
            set
            {
                // With a missing or empty source, the current LogoPath becomes the source and
                // advanced controls are turned off.
                if (string.IsNullOrEmpty(value) || !File.Exists(value))
                {
                    IsAdvancedControlEnabled = false;
                    SetProperty(ref _mSourceLogoPath, LogoPath);
                    
                    return;
                }

                IsAdvancedControlEnabled = true;
                SetProperty(ref _mSourceLogoPath, value);
            }
        }

        /// <summary>
        /// Get the source derived from the current image.
        /// </summary>
        public BasePrintLogo Logo
        {
            get
            {
                return _mLogo;
            }
            set
            {
                SetProperty(ref _mLogo, value);
                // LogoSource is computed from Logo, so it must be raised again whenever Logo
                // changes.
                NotifyPropertyChanged("LogoSource");
            }
        }

        /// <summary>
        /// Logo Image.
        /// </summary>
        public ImageSource LogoSource
        {
            get
            {
                // Builds a new bitmap on every read, and requires Logo to be set.
                return ConvertBitmap(_mLogo.ImageData);
            }
        }

        /// <summary>
        /// Get or set the ditering level.
        /// </summary>
        public double Level
        {
            get
            {
                return _mLevel;
            }
            set
            {
                SetProperty(ref _mLevel, value);
            }
        }

        /// <summary>
        /// Get or set the dithering algorithm.
        /// </summary>
        public int DitherId
        {
            get
            {
                return _mDitherId;
            }
            set
            {
                SetProperty(ref _mDitherId, value);
            }
        }

        /// <summary>
        /// Get or set a flag indicating that advanced control is enabled.
        /// </summary>
        public bool IsAdvancedControlEnabled
        {
            get { return _mIsAdvancedControlEnabled; }
            set
            {
                // This bypasses SetProperty, so the notification and log entry happen even when
                // the value is unchanged.
                _mIsAdvancedControlEnabled = value;
                NotifyPropertyChanged("IsAdvancedControlEnabled");
                Logger.Info("Advanced control state was {0} because the original source was: {1}", value ? "enabled" : "disabled", value ? "valid" : "not found");
            }
        }

        /// <summary>
        /// Commit image changes.
        /// </summary>
        public void Commit()
        {
            NotifyPropertyChanged("LogoSource");

            if (File.Exists(LogoPath))
            {
                File.Delete(LogoPath);
            }

            Logo.Save(LogoPath);
        }

        /// <summary>
        /// Load an image at the given source path.
        /// </summary>
        /// <param name="path">The location of the image to load.</param>
        public void LoadImage(string path)
        {          
            // SourceLogoPath must be set first because UpdateLogoByTag reads it. The loaded copy
            // stays the source; the Commit inside UpdateLogoByTag writes the converted logo to the
            // per-index path chosen below.
            SourceLogoPath = path;
            // Cleared so that only the per-index setting chosen below becomes the save target. An
            // unknown index leaves LogoPath empty.
            LogoPath = string.Empty;

            // Only indexes 1 to 3 have a stored last-logo path. Any other index logs an error and
            // loads nothing.
            switch (Index)
            {
                case 1:
                    LogoPath = Properties.Settings.Default.LAST_LOGO_1;
                    break;
                case 2:
                    LogoPath = Properties.Settings.Default.LAST_LOGO_2;
                    break;
                case 3:
                    LogoPath = Properties.Settings.Default.LAST_LOGO_3;
                    break;
                default:
                    Logger.Error("Unsupported logo index: {0}", Index);
                    return;
            }

            UpdateLogoByTag(false);
        }

        /// <summary>
        /// Convert the current source image into the correct format and save it at the logo path.
        /// </summary>
        /// <param name="doInvert">Whether the inversion setting should be applied.</param>
        public void UpdateLogoByTag(bool doInvert = false)
        {
            // The file may have been removed between being chosen and being loaded.
            if (!File.Exists(_mSourceLogoPath))
            {
                Logger.Info("File {0} was removed before we could open it", _mSourceLogoPath);
                return; 
            }

            try
            {
                var logo = new BasePrintLogo(BinaryFile.From(_mSourceLogoPath), PhoenixLogoAbsWidth, PhoenixLogoMaxHeight);
                
                // Dithering runs before inversion, so inversion works on the dithered image.
                // LoadImage passes false, so a fresh load never inverts.
                logo.ApplyDithering((DitherAlgorithms)DitherId, (byte)Level);

                if (doInvert && IsInverted)
                {
                    logo.ApplyColorInversion();
                }

                Logo = logo;
                // Commit saves to the current LogoPath.
                Commit();
            }
            catch (Exception e)
            {
                // Any failure while reading, dithering or saving is only logged. If it happens
                // before the assignment, Logo keeps its previous value.
                Logger.Error("Failed to load logo: {0}", e.Message);
            }
        }

        private static BitmapImage ConvertBitmap(Image imageIn)
        {
            var ms = new MemoryStream();
            imageIn.Save(ms, ImageFormat.Bmp);

            var image = new BitmapImage();
            image.BeginInit();
            ms.Seek(0, SeekOrigin.Begin);
            image.StreamSource = ms;
            image.EndInit();
            image.CacheOption = BitmapCacheOption.Default;

            // A frozen image can be used from threads other than the one that created it.
            if (image.CanFreeze)
            {
                image.Freeze();
            }

            return image;
        }

        /// <summary>
        /// Copy the given logo into the logo root directory.
        /// </summary>
        /// <param name="path">Directory path to the logo to copy.</param>
        /// <returns>The new path to the logo</returns>
        public string CopyImageToLogoDir(string path)
        {
            try
            {
                var filename = Path.GetFileName(path);
                // A null path gives an empty name. File.Copy then throws and the method returns
                // string.Empty.
                filename = string.IsNullOrEmpty(filename) ? string.Empty : filename;

                var destination = Path.Combine(Properties.Settings.Default.LOGO_ROOT, filename);

                // File.Copy cannot copy a file onto itself, so identical paths are routed through
                // a temporary file. The comparison is an exact string match, so paths that differ
                // only in case or separators take the first branch.
                if (!destination.Equals(path))
                {
                    File.Copy(path, destination, true);
                }
                else
                {
                    // copy and replace the existing file with a completely new copy
                    var temp = Path.GetTempFileName();
                    File.Copy(path, temp, true);
                    File.Delete(destination);
                    File.Copy(temp, destination);
                    File.Delete(temp);
                }
                return destination;
            }
            catch (Exception e)
            {
                Logger.Error("Failed to copy logo: {0}", e.Message);
                // An empty string tells callers the copy failed.
                return string.Empty;
            }
        }
    }
}
