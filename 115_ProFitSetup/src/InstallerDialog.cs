    /*
     * A top-most installer dialog that takes the style defined for TopMostDialog and, when
     * RecenterOnResize is on, shifts itself by half of each size change so its centre stays put.
     */
    using Zenrovio.Shared.Controls.WPF;
    using System.Windows;

    namespace ProFit.Setup
    {
        public class InstallerDialog : TopMostDialog
        {
            public InstallerDialog()
            {
                if (TryFindResource(typeof(TopMostDialog)) is Style styleResource)
                {
                    Style = styleResource;
                }
            }

            public bool RecenterOnResize { get; set; }

            protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
            {
                base.OnRenderSizeChanged(sizeInfo);

                if (RecenterOnResize)
                {
                    if (sizeInfo.HeightChanged)
                    {
                        // Example: height grows from 400 to 500, so Top changes by (400 - 500) / 2
                        // = -50, moving the window up by half the growth.
                        Top += (sizeInfo.PreviousSize.Height - sizeInfo.NewSize.Height) / 2;
                    }
                    if (sizeInfo.WidthChanged)
                    {
                        Left += (sizeInfo.PreviousSize.Width - sizeInfo.NewSize.Width) / 2;
                    }
                }
            }
        }
    }
