namespace ProFit.Application.Main.Managers
{
    using System.ComponentModel;
    using System.Drawing.Printing;

    /// <summary>
    /// Checks for availability and suitability of printing on this computer.
    /// </summary>
    internal sealed class PrintingValidationManager
    {
        // Singleton instance
        private static PrintingValidationManager m_instance;

        // Printing-related Variables
        private bool m_printingAvailable;
        /// <summary>
        /// Stays false until ReValidateSettings runs, so preview is treated as incorrect before the
        /// first check.
        /// </summary>
        private bool m_isCorrectPreview;
        /// <summary>
        /// Margins are in hundredths of an inch, so 100 is one inch on each side; replaced by every
        /// run of CheckInstalledPrinters.
        /// </summary>
        private Margins m_printingMargins = new (100, 100, 100, 100);
        private PaperKind m_paperKind = PaperKind.Letter;

        /// <summary>
        /// Initializes a new instance of the <see cref="PrintingValidationManager"/> class.
        /// </summary>
        private PrintingValidationManager()
        {
        }

        /// <summary>
        /// Gets the singleton instance.
        /// </summary>
        /// <value>The singleton instance.</value>
        public static PrintingValidationManager Instance
        {
            get
            {
                if (m_instance == null)
                {
                    m_instance = new PrintingValidationManager();
                }

                return m_instance;
            }
        }

        /// <summary>
        /// This method will recheck the settings of the machine to determine printing availability.
        /// </summary>
        public void ReValidateSettings()
        {
            // Every branch below sets both the margins and the paper kind, so callers always see a
            // matching pair after a revalidation.
            Instance.CheckInstalledPrinters();
        }

        /// <summary>
        /// Gets a value indicating whether [printing available].
        /// </summary>
        /// <value><c>true</c> if [printing available]; otherwise, <c>false</c>.</value>
        public bool PrintingAvailable
        {
            get
            {
                return m_printingAvailable;
            }

            private set
            {
                m_printingAvailable = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is correct preview.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is correct preview; otherwise, <c>false</c>.
        /// </value>
        public bool IsCorrectPreview
        {
            get
            {
                return m_isCorrectPreview;
            }

            private set
            {
                m_isCorrectPreview = value;
            }
        }

        /// <summary>
        /// Checks the installed printers, looking for a default printer and setting values.
        /// </summary>
        private void CheckInstalledPrinters()
        {
            PrinterSettings.StringCollection printers = null;

            try
            {
                printers = PrinterSettings.InstalledPrinters;
                // Set before the count check, so a machine with no printers still reports a
                // correct preview unless the query throws.
                m_isCorrectPreview = true;
                PrintingAvailable = printers != null && printers.Count > 0;
            }
            catch (Win32Exception)
            {
                PrintingAvailable = false;
                m_isCorrectPreview = false;
            }

            if (PrintingAvailable)
            {
                var pageSettings = new PageSettings();
                // An invalid default printer is treated like having no printer: printing is
                // disabled and Letter-style margins with Custom paper are used.
                if (!pageSettings.PrinterSettings.IsValid)
                {
                    PrintingAvailable = false;
                    PrintingPaperKind = PaperKind.Custom;
                    PrintingMargins = new Margins(500, 200, 300, 200);

                    return;
                }

                try
                {
                    // Reading PaperSize is only a probe; it can throw InvalidPrinterException even
                    // after IsValid passed, and the value is read again below.
                    var paperSize = pageSettings.PaperSize;
                }
                catch (InvalidPrinterException)
                {
                    m_isCorrectPreview = false;
                    PrintingMargins = new Margins(500, 200, 300, 200);
                    PrintingPaperKind = PaperKind.Custom;
                    return;
                }

                if (pageSettings.PaperSize.Kind == PaperKind.A4)
                {
                    // A4 gets a 4-inch left margin instead of 5 and a 2-inch top margin instead of
                    // 3.
                    PrintingMargins = new Margins(400, 200, 200, 200);
                    PrintingPaperKind = PaperKind.A4;
                }
                else if (pageSettings.PaperSize.Kind == PaperKind.Letter || (pageSettings.PaperSize.Kind == PaperKind.Custom && pageSettings.PaperSize.Height == 1100 && pageSettings.PaperSize.Width == 850))
                {
                    PrintingMargins = new Margins(500, 200, 300, 200);
                    PrintingPaperKind = PaperKind.Letter;
                }
                else
                {
                    // Any other paper size still allows printing but marks the preview as not
                    // matching the page layout.
                    m_isCorrectPreview = false;
                    PrintingMargins = new Margins(500, 200, 300, 200);
                    PrintingPaperKind = PaperKind.Custom;
                }
            }
            else
            {
                PrintingMargins = new Margins(500, 200, 300, 200);
                PrintingPaperKind = System.Drawing.Printing.PaperKind.Custom;
            }
        }

        /// <summary>
        /// Gets the printing margins.
        /// </summary>
        /// <value>The printing margins.</value>
        public Margins PrintingMargins
        {
            get
            {
                return m_printingMargins;
            }

            private set
            {
                m_printingMargins = value;
            }
        }

        /// <summary>
        /// Gets the PaperKind.
        /// </summary>
        /// <value>The PaperKindsettings.</value>
        public PaperKind PrintingPaperKind
        {
            get
            {
                // Checked against the current default printer on every read, so the result can
                // change without a revalidation.
                var pageSettings = new PageSettings();
                var paperS = pageSettings.PrinterSettings.PaperSizes.GetEnumerator();
                while (paperS.MoveNext())
                {
                    if ((paperS.Current as PaperSize).Kind == m_paperKind)
                    {
                        return m_paperKind;
                    }
                }

                // Also returned when the stored kind is already Custom but the printer lists no
                // Custom size, or lists no sizes at all.
                return PaperKind.Custom;
            }

            private set
            {
                if (m_paperKind != value)
                {
                    m_paperKind = value;
                }
            }
        }
    }
}
