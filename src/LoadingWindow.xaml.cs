/*
 * Copies a directory tree from a source to a destination on a BackgroundWorker while the window
 * shows copy progress. Dzialaj stores both paths and starts the worker. DoWork copies recursively
 * and reports percentages, which the ProgressChanged handler puts on the progress bar. On
 * completion the window shows either the error or a success message, then closes itself.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;

namespace Nexo_Import_Towarow_XLS
{
    /// <summary>
    /// Interaction logic for LoadingWindow.xaml
    /// </summary>
    public partial class LoadingWindow : Window
    {

        private string source;
        private string destination;
        /// <summary>
        /// Configured in the constructor for progress and cancellation. Dzialaj must not start it
        /// again while it is still busy, because RunWorkerAsync throws in that case.
        /// </summary>
        public BackgroundWorker worker = new BackgroundWorker();
        public StartWindow oknoStartowe = null;
        public LoadingWindow()
        {
            InitializeComponent();
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);

            worker.WorkerReportsProgress = true;
            worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
            worker.WorkerSupportsCancellation = true;
        }

        /// <summary>
        /// Raised on the thread that started the worker, so the UI control can be set directly.
        /// </summary>
        void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            ProgressBar.Value = e.ProgressPercentage;
        }

        void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A copy error thrown in DoWork arrives here in e.Error.
            if (e.Error != null)
            {
                MessageBox.Show("Nie można dostosować, ponieważ: \n\n" + e.Error.Message, "Błąd", MessageBoxButton.OK, MessageBoxImage.Warning);
                this.Close();
                return;
            }
            // On success, the second label is cleared and the first shows the final message before
            // the window closes.
            KomunikatLabel.Refresh();
            KomunikatLabel2.Content = "";
            KomunikatLabel2.Refresh();
            KomunikatLabel.Content = "Dostosowano program do podmiotu.";
            MessageBox.Show("Dostosowano program do podmiotu.", "Dostosowano", MessageBoxButton.OK, MessageBoxImage.Information);
            this.Close();
        }

        /// <summary>
        /// Runs off the UI thread. Any exception thrown by DirectoryCopy is not caught here and
        /// surfaces in e.Error.
        /// </summary>
        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            DirectoryCopy(source, destination, true);


        }



        private void ProgressBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
        }

        /// <summary>
        /// Files in each directory are overwritten if they already exist at the destination, and
        /// subdirectories are handled by recursion.
        /// </summary>
        private void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {

            DirectoryInfo dir = new DirectoryInfo(sourceDirName);
            DirectoryInfo[] dirs = dir.GetDirectories();

            // If the source directory does not exist, throw an exception. 
            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            // If the destination directory does not exist, create it.
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }



            // Get the file contents of the directory to copy. 
            FileInfo[] files = dir.GetFiles();

            // Percentages are per directory level. With 4 files, progress goes 25, 50, 75, 100. A
            // directory with no files never enters the loop, so the division by zero never runs.
            decimal iloscElementow = files.Count();
            decimal currentElem = 0;

            foreach (FileInfo file in files)
            {
                // Create the path to the new copy of the file. 
                string temppath = Path.Combine(destDirName, file.Name);

                // Copy the file. 
                file.CopyTo(temppath, true);

                currentElem++;
                worker.ReportProgress((int)((currentElem / iloscElementow) * 100));
            }

            // If copySubDirs is true, copy the subdirectories. 
            if (copySubDirs)
            {
                // The counter restarts for subdirectories, and nested calls report their own
                // values, so the bar can move back down during a deep copy.
                iloscElementow = dirs.Count();
                currentElem = 0;
                foreach (DirectoryInfo subdir in dirs)
                {
                    // Create the subdirectory. 
                    string temppath = Path.Combine(destDirName, subdir.Name);

                    // Copy the subdirectories. 
                    DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                    currentElem++;
                    worker.ReportProgress((int)((currentElem / iloscElementow) * 100));
                }
            }
        }

        /// <summary>
        /// Both paths must be set before the worker starts, because DoWork reads them from the
        /// fields.
        /// </summary>
        public void Dzialaj(string zrodlo, string cel)
        {
            source = zrodlo;
            destination = cel;

            worker.RunWorkerAsync();
        }
    }
}
