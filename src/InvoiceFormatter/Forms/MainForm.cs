/*
 * Shows invoice files from three folders taken from the settings (input, working and output) in
 * three list views. The constructor loads the settings, creates the window handle and starts three
 * background tasks. Each task builds a FileWatcherHelper for one folder, subscribes to its
 * new-file and removed-file events and scans the folder. Those events arrive on worker threads, so
 * every add, remove and state handler re-invokes itself on the UI thread before it touches a list.
 * Menu and double-click handlers only call MoveToDestination, CreateInvoiceAsync or open dialogs;
 * the lists change only through watcher events, drag-and-drop and the folder reset.
 */
using InvoiceFormatter.Components;
using InvoiceFormatter.Forms;
using InvoiceFormatter.Helpers;
using InvoiceFormatter.Settings;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
namespace InvoiceFormatter.Forms;

public class MainForm : Form
{
    /// <summary>
    /// Each task runs one of the Initialize* methods. The folder button reassigns all three, and
    /// the earlier task objects are simply replaced.
    /// </summary>
    private      Task?                fileWatcherTaskInput;
    private      Task?                fileWatcherTaskWorking;
    private      Task?                fileWatcherTaskOutput;
    /// <summary>
    /// These are assigned on the background tasks, so each stays null until its task has run. This
    /// is why the folder handler disposes them with the null-conditional operator.
    /// </summary>
    private      FileWatcherHelper?   fileWatcherHelperInput;
    private      FileWatcherHelper?   fileWatcherHelperWorking;
    private      FileWatcherHelper?   fileWatcherHelperOutput;
    /// <summary>
    /// Passed to every StartNew call. A cancelled token keeps a task that has not started from
    /// running, but it does not stop one that is already running.
    /// </summary>
    private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
    private StringBuilder StringBiBuilderLog { get; set; } = new StringBuilder();
    /// <summary>
    /// Returns a new string holding the builder's text at the moment of the read.
    /// </summary>
    public string Log => StringBiBuilderLog.ToString();

    public MainForm()
    {
        InitializeComponent();
        // InitializeComponent must run first, because ApplySettings writes into the text box and
        // status labels it creates. ApplySettings must run before the watcher tasks start, because
        // they read the folder paths from the settings it loads.
        ApplySettings();

        AddEvents();
        InitializeListViewFileInfos();
        // InvokeRequired holds only once the handle exists, so it is made before the watchers start.
        CreateHandle();

        // An exception rethrown by an Initialize method is stored in the returned task and does
        // not reach the UI thread.
        fileWatcherTaskInput   = Task.Factory.StartNew(InitializeFileWatcherInput, cancellationTokenSource.Token);
        fileWatcherTaskWorking = Task.Factory.StartNew(InitializeFileWatcherWorking, cancellationTokenSource.Token);
        fileWatcherTaskOutput  = Task.Factory.StartNew(InitializeFileWatcherOutput, cancellationTokenSource.Token);
    }

    /// <summary>
    /// Drag handlers are attached to the input list only.
    /// </summary>
    private void AddEvents()
    {
        listViewInputFileInfos.DragEnter += ListViewFiles_DragEnter;
        listViewInputFileInfos.DragDrop += ListViewFiles_DragDrop;
    }

    /// <summary>
    /// Clears only the input list. BeginUpdate/EndUpdate suppress repainting while the clear runs,
    /// and the InvokeRequired branch lets any thread call this method.
    /// </summary>
    private void InitializeListViewFileInfos()
    {
        if (this.InvokeRequired)
        {
            this.Invoke(InitializeListViewFileInfos);
        }
        else
        {
            listViewInputFileInfos.BeginUpdate();
            listViewInputFileInfos.Items.Clear();
            listViewInputFileInfos.EndUpdate();
        }
    }
    /// <summary>
    /// The cursor shows Copy only when the dragged data carries file paths; otherwise it shows None
    /// and the drop is refused.
    /// </summary>
    private void ListViewFiles_DragEnter(object sender, DragEventArgs e)
    {
        e.Effect = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
    }

    /// <summary>
    /// Dropped paths take the same route as watcher-reported files, so the e-invoice test and the
    /// duplicate test apply to them. A dropped folder also becomes a FileInfo, but File.Exists is
    /// false for a directory, so IsNewFile skips it.
    /// </summary>
    private void ListViewFiles_DragDrop(object sender, DragEventArgs e)
    {
        if (e.Data.GetDataPresent(DataFormats.FileDrop))
        {
            string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
            foreach (var file in files)
            {
                var fileInfo = new FileInfo(file);
                AddListViewItemInput(fileInfo);
            }  
        }
    }

    /// <summary>
    /// Builds the title from the product name, product version and process bitness. It then reloads
    /// the settings and shows the input folder plus two settings values in the status bar, each
    /// after a fixed prefix.
    /// </summary>
    private void ApplySettings()
    {
        var bit = Environment.Is64BitProcess ? "64 Bit" : "32 Bit";
        this.Text = Application.ProductName + " " + Application.ProductVersion + " - " + bit;
        SettingsManager.Load();
        textBoxInvoiceDirectoryInput.Text = SettingsManager.ApplicationSettings.InvoiceDirectoryInput;
        toolStripStatusLabelLicenseKey.Text = "Lizenzschlüssel: " + SettingsManager.ApplicationSettings.LicenseKey;
        toolStripStatusLabelChatGptApiKey.Text = "API Schlüssel: " + SettingsManager.ApplicationSettings.ChatGptApiKeyDisplay;
    }

    /// <summary>
    /// Shows SettingForm modally; the using block disposes it once the dialog closes.
    /// </summary>
    private void helpToolStripMenuItem_Click(object sender, EventArgs e)
    {
        using (SettingForm setting = new SettingForm())
        {
            setting.ShowDialog();
        }
    }

    private void quitToolStripMenuItem_Click(object sender, EventArgs e)
    {
        Close();
    }

    /// <summary>
    /// Copies the typed folder into the settings, writes them, then reloads and redisplays them.
    /// The watchers keep their current folders, because this handler does not restart them.
    /// </summary>
    private void saveToolStripButton_Click(object sender, EventArgs e)
    {
        SettingsManager.ApplicationSettings.InvoiceDirectoryInput = textBoxInvoiceDirectoryInput.Text;
        SettingsManager.Save();
        ApplySettings();
    }

    /// <summary>
    /// Events are subscribed before the watcher is created and the folder is scanned, so files
    /// found by the first scan already reach the handlers.
    /// </summary>
    private void InitializeFileWatcherInput()
    {
        try
        {
            fileWatcherHelperInput = new FileWatcherHelper(SettingsManager.ApplicationSettings.InvoiceDirectoryInput);
            fileWatcherHelperInput.NewFileAvailable += FileWatcherInput_NewFileAvailable;
            fileWatcherHelperInput.RemovedFileAvailable += FileWatcherInput_RemovedFileAvailable;
            fileWatcherHelperInput.CreateFileSystemWatcher(false);
            fileWatcherHelperInput.SearchDirectory();
        }
        catch (Exception e)
        {
            // Runs on the background task, so the console output and the rethrow both stay inside
            // that task.
            Console.WriteLine(e);
            throw;
        }
    }
    /// <summary>
    /// Same sequence as the input watcher, applied to the working folder.
    /// </summary>
    private void InitializeFileWatcherWorking()
    {
        try
        {
            fileWatcherHelperWorking = new FileWatcherHelper(SettingsManager.ApplicationSettings.InvoiceDirectoryWorking);
            fileWatcherHelperWorking.NewFileAvailable += FileWatcherWorking_NewFileAvailable;
            fileWatcherHelperWorking.RemovedFileAvailable += FileWatcherWorking_RemovedFileAvailable;
            fileWatcherHelperWorking.CreateFileSystemWatcher(false);
            fileWatcherHelperWorking.SearchDirectory();
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            throw;
        }
    }
    /// <summary>
    /// Same sequence again for the output folder, but the scan is given the extensions ".pdf" and
    /// ".xml", while the other two scans pass no filter.
    /// </summary>
    private void InitializeFileWatcherOutput()
    {
        try
        {
            fileWatcherHelperOutput = new FileWatcherHelper(SettingsManager.ApplicationSettings.InvoiceDirectoryOutput);
            fileWatcherHelperOutput.NewFileAvailable += FileWatcherOutput_NewFileAvailable;
            fileWatcherHelperOutput.RemovedFileAvailable += FileWatcherOutput_RemovedFileAvailable;
            fileWatcherHelperOutput.CreateFileSystemWatcher(false);
            fileWatcherHelperOutput.SearchDirectory([".pdf", ".xml"]);
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            throw;
        }
    }

    /// <summary>
    /// The helper passes the FileInfo as the event sender. A sender of any other type is ignored,
    /// and the same rule holds for the five handlers below.
    /// </summary>
    private void FileWatcherInput_NewFileAvailable(object? sender, EventArgs e)
    {
        if (sender is FileInfo)
        {
            AddListViewItemInput((FileInfo)sender);
        }
    }
    private void FileWatcherWorking_NewFileAvailable(object? sender, EventArgs e)
    {
        if (sender is FileInfo)
        {
            AddListViewItemWorking((FileInfo)sender);
        }
    }
    private void FileWatcherOutput_NewFileAvailable(object? sender, EventArgs e)
    {
        if (sender is FileInfo)
        {
            AddListViewItemOutput((FileInfo)sender);
        }
    }
    private void FileWatcherInput_RemovedFileAvailable(object? sender, EventArgs e)
    {
        if (sender is FileInfo)
        {
            RemoveListViewItemInput((FileInfo)sender);
        }
    }
    private void FileWatcherWorking_RemovedFileAvailable(object? sender, EventArgs e)
    {
        if (sender is FileInfo)
        {
            RemoveListViewItemWorking((FileInfo)sender);
        }
    }
    private void FileWatcherOutput_RemovedFileAvailable(object? sender, EventArgs e)
    {
        if (sender is FileInfo)
        {
            RemoveListViewItemOutput((FileInfo)sender);
        }
    }

    /// <summary>
    /// Invoke is synchronous, so the watcher thread waits until the UI thread has removed the item.
    /// </summary>
    private void RemoveListViewItemInput(FileInfo fileInfo)
    {
        if (this.InvokeRequired)
        {
            this.Invoke((MethodInvoker)delegate {
                RemoveListViewItemInput(fileInfo);
            });
        }
        else
        {
            FileInfoListViewItem? fileInfoListViewItem = null;
            foreach (FileInfoListViewItem item in listViewInputFileInfos.Items)
            {
                // Paths are compared with case-sensitive ==, so a path that differs only in letter
                // case is not matched. Only the first match is removed, and IsNewFile keeps at
                // most one item per path.
                if (item.FileInfo.FullName == fileInfo.FullName)
                {
                    fileInfoListViewItem = item;
                    break;
                }
            }

            if (fileInfoListViewItem != null)
            {
                listViewInputFileInfos.Items.Remove(fileInfoListViewItem);
            }
        }
    }
    private void RemoveListViewItemWorking(FileInfo fileInfo)
    {
        if (this.InvokeRequired)
        {
            this.Invoke((MethodInvoker)delegate {
                RemoveListViewItemWorking(fileInfo);
            });
        }
        else
        {
            FileInfoListViewItem? fileInfoListViewItem = null;
            foreach (FileInfoListViewItem item in listViewWorkingFileInfos.Items)
            {
                if (item.FileInfo.FullName == fileInfo.FullName)
                {
                    fileInfoListViewItem = item;
                    break;
                }
            }

            if (fileInfoListViewItem != null)
            {
                listViewWorkingFileInfos.Items.Remove(fileInfoListViewItem);
            }
        }
    }
    private void RemoveListViewItemOutput(FileInfo fileInfo)
    {
        if (this.InvokeRequired)
        {
            this.Invoke((MethodInvoker)delegate {
                RemoveListViewItemOutput(fileInfo);
            });
        }
        else
        {
            FileInfoListViewItem? fileInfoListViewItem = null;
            foreach (FileInfoListViewItem item in listViewOutputFileInfos.Items)
            {
                if (item.FileInfo.FullName == fileInfo.FullName)
                {
                    fileInfoListViewItem = item;
                    break;
                }
            }

            if (fileInfoListViewItem != null)
            {
                listViewOutputFileInfos.Items.Remove(fileInfoListViewItem);
            }
        }
    }

    /// <summary>
    /// The watcher reports one new file several times (Created and Changed). Only a file that still
    /// exists and is not yet listed gets an item, since the item waits for a missing file forever.
    /// </summary>
    private bool IsNewFile(ListView listView, FileInfo fileInfo)
    {
        if (!File.Exists(fileInfo.FullName)) return false;
        foreach (FileInfoListViewItem item in listView.Items)
        {
            // Case-sensitive, like the lookup in the remove methods.
            if (item.FileInfo.FullName == fileInfo.FullName) return false;
        }
        return true;
    }

    private void AddListViewItemInput(FileInfo fileInfo)
    {
        try
        {
            // A call from a worker thread sleeps one second on that thread before marshalling, and
            // it pays this for every file. Calls from the UI thread, such as a drop, skip the
            // wait.
            if (this.InvokeRequired)
            {
                Thread.Sleep(new TimeSpan(0,0,0,1));
                this.Invoke((MethodInvoker)delegate {
                    AddListViewItemInput(fileInfo);
                });
            }
            else
            {
                if (!IsNewFile(listViewInputFileInfos, fileInfo)) return;
                // In all three lists the item is built with the input folder as typed in the text
                // box, not with the folder that the file came from.
                var fileInfoListViewItem = new FileInfoListViewItem(fileInfo, textBoxInvoiceDirectoryInput.Text);
                // An e-invoice is moved straight to the output folder and is never added to the
                // input list.
                if (fileInfoListViewItem.IsEInvoice)
                {
                    fileInfoListViewItem.MoveToDestination(SettingsManager.ApplicationSettings.InvoiceDirectoryOutput);
                }
                else
                {
                    fileInfoListViewItem.State = Enums.InoviceStateEnum.Imported;
                    listViewInputFileInfos.Items.Add(fileInfoListViewItem);
                }
            }
        }
        catch (Exception  e)
        {
            Console.WriteLine(e);
            throw;
        }
    }
    private void AddListViewItemWorking(FileInfo fileInfo)
    {
        try
        {
            if (this.InvokeRequired)
            {
                Thread.Sleep(new TimeSpan(0,0,0,1));
                this.Invoke((MethodInvoker)delegate {
                    AddListViewItemWorking(fileInfo);
                });
            }
            else
            {
                // Same duplicate test, applied to the working list.
                if (!IsNewFile(listViewWorkingFileInfos, fileInfo)) return;
                var fileInfoListViewItem = new FileInfoListViewItem(fileInfo, textBoxInvoiceDirectoryInput.Text);
                // An e-invoice in the working folder is also moved straight to the output folder
                // and is not listed.
                if (fileInfoListViewItem.IsEInvoice)
                {
                    fileInfoListViewItem.MoveToDestination(SettingsManager.ApplicationSettings.InvoiceDirectoryOutput);
                }
                else 
                {
                    fileInfoListViewItem.State = Enums.InoviceStateEnum.Working_Waiting;
                    listViewWorkingFileInfos.Items.Add(fileInfoListViewItem);
                    // The handlers are attached after the item is listed, so a state set by them
                    // always lands on a visible item. The ! suppresses the nullability mismatch
                    // between the handler signatures and the event delegates.
                    fileInfoListViewItem.RaiseError += FileInfoListViewItem_RaiseError!;
                    fileInfoListViewItem.RaiseCompleted += FileInfoListViewItem_RaiseCompleted!;
                    // Auto start runs the same creation as the menu command, once the item waits
                    // and its events are handled. Input and output items start no run.
                    if (SettingsManager.ApplicationSettings.AutoStartInvoiceCreation)
                    {
                        fileInfoListViewItem.CreateInvoiceAsync();
                    }
                }
                
            }
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            throw;
        }
    }
    private void AddListViewItemOutput(FileInfo fileInfo)
    {
        try
        {
            if (this.InvokeRequired)
            {
                Thread.Sleep(new TimeSpan(0,0,0,1));
                this.Invoke((MethodInvoker)delegate {
                    AddListViewItemOutput(fileInfo);
                });
            }
            else
            {
                // Output items get no e-invoice test and no event handlers; they are only listed
                // as Exported.
                if (!IsNewFile(listViewOutputFileInfos, fileInfo)) return;
                var fileInfoListViewItem = new FileInfoListViewItem(fileInfo, textBoxInvoiceDirectoryInput.Text);
                fileInfoListViewItem.State = Enums.InoviceStateEnum.Exported;
                listViewOutputFileInfos.Items.Add(fileInfoListViewItem);
            }
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            throw;
        }
    }

    /// <summary>
    /// CreateInvoiceAsync may report completion from another thread. The handler re-invokes itself
    /// with the same arguments on the UI thread before it sets Working_Finished.
    /// </summary>
    private void FileInfoListViewItem_RaiseCompleted(object sender, EventArgs e)
    {
        if (this.InvokeRequired)
        {
            this.Invoke(FileInfoListViewItem_RaiseCompleted, sender, e);
        }
        else
        {
            if (sender is FileInfoListViewItem)
            {
                var item = (FileInfoListViewItem)sender;
                item.State = Enums.InoviceStateEnum.Working_Finished;
            }
        }
    }
    /// <summary>
    /// Same marshalling as the completed handler; this one sets Working_Error.
    /// </summary>
    private void FileInfoListViewItem_RaiseError(object sender, EventArgs e)
    {
        if (this.InvokeRequired)
        {
            this.Invoke(FileInfoListViewItem_RaiseError, sender, e);
        }
        else
        {
            if (sender is FileInfoListViewItem)
            {
                var item = (FileInfoListViewItem)sender;
                item.State = Enums.InoviceStateEnum.Working_Error;
            }
        }
    }

    private void toolStripButtonInvoiceDirectoryInput_Click(object sender, EventArgs e)
    {
        using (var folderBrowserDialog = new FolderBrowserDialog())
        {
            folderBrowserDialog.Description = "Wählen Sie ein Verzeichnis aus";
            folderBrowserDialog.ShowNewFolderButton = true;

            // The dialog opens at the current text-box path, if there is one.
            if (!string.IsNullOrEmpty(textBoxInvoiceDirectoryInput.Text))
            {
                folderBrowserDialog.SelectedPath = textBoxInvoiceDirectoryInput.Text;
            }

            if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
            {
                textBoxInvoiceDirectoryInput.Text = folderBrowserDialog.SelectedPath;
                // The watchers read their directories from the settings in memory; the save button
                // writes the chosen folder to the file.
                SettingsManager.ApplicationSettings.InvoiceDirectoryInput = folderBrowserDialog.SelectedPath;
                // All three watchers are disposed and restarted, although only the input folder
                // changed. The working and output watchers re-read their unchanged settings. Items
                // already listed stay in place, and the new scans add only paths that IsNewFile
                // does not find listed.
                fileWatcherHelperInput?.Dispose();
                fileWatcherHelperWorking?.Dispose();
                fileWatcherHelperOutput?.Dispose();
                fileWatcherTaskInput = Task.Factory.StartNew(InitializeFileWatcherInput, cancellationTokenSource.Token);
                fileWatcherTaskWorking = Task.Factory.StartNew(InitializeFileWatcherWorking, cancellationTokenSource.Token);
                fileWatcherTaskOutput = Task.Factory.StartNew(InitializeFileWatcherOutput, cancellationTokenSource.Token);
            }
        }
    }

    /// <summary>
    /// Sends every selected input item to the working folder. Removal events from the watcher
    /// threads go through Invoke and cannot run on the UI thread until this loop ends, so
    /// SelectedItems stays stable while it is indexed.
    /// </summary>
    private void createInvoiceFileInputToolStripMenuItem_Click(object sender, EventArgs e)
    {
        if (listViewInputFileInfos.SelectedItems.Count <= 0) return;
        for (int i = 0; i < listViewInputFileInfos.SelectedItems.Count; i++)
        {
            var listViewItem = (FileInfoListViewItem)listViewInputFileInfos.SelectedItems[i];
            listViewItem.MoveToDestination(SettingsManager.ApplicationSettings.InvoiceDirectoryWorking);
        }
    }

    private void helpToolStripButton_Click(object sender, EventArgs e)
    {
        using (SettingForm setting = new SettingForm())
        {
            setting.ShowDialog();
        }
    }

    /// <summary>
    /// Only the first selected item is handled. A running item or a non-PDF is ignored; the
    /// extension is lowercased, so ".PDF" also passes.
    /// </summary>
    private void listViewWorkingFileInfos_DoubleClick(object? sender, EventArgs e)
    {
        if (listViewWorkingFileInfos.SelectedItems.Count <= 0) return;
        var fileInfoListViewItem = (FileInfoListViewItem)listViewWorkingFileInfos.SelectedItems[0];
        if (fileInfoListViewItem.State == Enums.InoviceStateEnum.Working_Running) return;
        if (fileInfoListViewItem.FileInfo.Extension.ToLower() != ".pdf") return;
        
        using (InvoiceForm invoiceForm = new InvoiceForm(fileInfoListViewItem))
        {
            invoiceForm.ShowDialog(this);
        } 
        // InvoiceForm can leave the item in Working_Retry. In that case the handlers are attached
        // again and a new run starts once the dialog has closed.
        if (fileInfoListViewItem.State == Enums.InoviceStateEnum.Working_Retry)
        {
            fileInfoListViewItem.RaiseError += FileInfoListViewItem_RaiseError!;
            fileInfoListViewItem.RaiseCompleted += FileInfoListViewItem_RaiseCompleted!;
            fileInfoListViewItem.CreateInvoiceAsync();
        }
    }
    /// <summary>
    /// Opens a PDF from the output list for viewing; no state check or retry follows.
    /// </summary>
    private void listViewOutputFileInfos_DoubleClick(object? sender, EventArgs e)
    {
        if (listViewOutputFileInfos.SelectedItems.Count <= 0) return;
        var fileInfoListViewItem = (FileInfoListViewItem)listViewOutputFileInfos.SelectedItems[0];
        if (fileInfoListViewItem.FileInfo.Extension.ToLower() != ".pdf") return;

        using (InvoiceForm invoiceForm = new InvoiceForm(fileInfoListViewItem))
        {
            invoiceForm.ShowDialog(this);
        } 
    }
    /// <summary>
    /// Runs the creation for the first selected item only, and only for a PDF; its state is not
    /// checked here. The completed and error handlers were attached when the item entered the
    /// working list.
    /// </summary>
    private void createInvoiceFileWorkingToolStripMenuItem_Click(object sender, EventArgs e)
    {
        if (listViewWorkingFileInfos.SelectedItems.Count <= 0) return;
        var fileInfoListViewItem = (FileInfoListViewItem)listViewWorkingFileInfos.SelectedItems[0];
        if (fileInfoListViewItem.FileInfo.Extension.ToLower() != ".pdf") return;
        
        fileInfoListViewItem.CreateInvoiceAsync();  
    } 

    /// <summary>
    /// Sends every selected input item to the output folder, with the same selection stability as
    /// the move to the working folder.
    /// </summary>
    private void moveToInputInvoiceDirectoryOutputToolStripMenuItem_Click(object sender, EventArgs e)
    {
        if (listViewInputFileInfos.SelectedItems.Count <= 0) return;
        for (int i = 0; i < listViewInputFileInfos.SelectedItems.Count; i++)
        {
            var listViewItem = (FileInfoListViewItem)listViewInputFileInfos.SelectedItems[i];
            listViewItem.MoveToDestination(SettingsManager.ApplicationSettings.InvoiceDirectoryOutput);
        }
    }

    /// <summary>
    /// Sends every selected working item to the output folder.
    /// </summary>
    private void moveToWorkingInvoiceDirectoryOutput_Click(object sender, EventArgs e)
    {
        if (listViewWorkingFileInfos.SelectedItems.Count <= 0) return;
        for (int i = 0; i < listViewWorkingFileInfos.SelectedItems.Count; i++)
        {
            var listViewItem = (FileInfoListViewItem)listViewWorkingFileInfos.SelectedItems[i];
            listViewItem.MoveToDestination(SettingsManager.ApplicationSettings.InvoiceDirectoryOutput);
        }
    }

    /// <summary>
    /// Holds the two context menus created with it in InitializeComponent. Dispose releases them,
    /// and base.Dispose releases the child controls.
    /// </summary>
    private IContainer? components = null;

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Builds the layout: a three-column table (200 px, the remaining width, 200 px) with rows
    /// alternating between 26 px labels and list views at one third of the height each. Every list
    /// view spans all three columns, and each "Fortschritt" column has width 0, so it stays hidden.
    /// </summary>
    private void InitializeComponent()
    {
        components = new Container();
        ComponentResourceManager resources = new ComponentResourceManager(typeof(MainForm));
        menuStripTop = new MenuStrip();
        fileToolStripMenuItem = new ToolStripMenuItem();
        quitToolStripMenuItem = new ToolStripMenuItem();
        helpToolStripMenuItem = new ToolStripMenuItem();
        toolStripTop = new ToolStrip();
        newToolStripButton = new ToolStripButton();
        openToolStripButton = new ToolStripButton();
        saveToolStripButton = new ToolStripButton();
        printToolStripButton = new ToolStripButton();
        toolStripSeparator = new ToolStripSeparator();
        cutToolStripButton = new ToolStripButton();
        copyToolStripButton = new ToolStripButton();
        pasteToolStripButton = new ToolStripButton();
        toolStripButtonInvoiceDirectoryInput = new ToolStripButton();
        toolStripSeparator1 = new ToolStripSeparator();
        helpToolStripButton = new ToolStripButton();
        statusStripButtom = new StatusStrip();
        toolStripStatusLabelLicenseKey = new ToolStripStatusLabel();
        toolStripStatusLabelChatGptApiKey = new ToolStripStatusLabel();
        listViewInputFileInfos = new ListView();
        columnHeaderPercentInfo = new ColumnHeader();
        columnHeaderName = new ColumnHeader();
        columnHeaderIsInvoice = new ColumnHeader();
        contextMenuStripListViewInputFileInfos = new ContextMenuStrip(components);
        createInvoiceFileInputToolStripMenuItem = new ToolStripMenuItem();
        toolStripSeparator2 = new ToolStripSeparator();
        moveToInputInvoiceDirectoryOutputToolStripMenuItem = new ToolStripMenuItem();
        labelInvoiceDirectoryInput = new Label();
        textBoxInvoiceDirectoryInput = new TextBox();
        tableLayoutPanel1 = new TableLayoutPanel();
        listViewOutputFileInfos = new ListView();
        columnHeader7 = new ColumnHeader();
        columnHeader8 = new ColumnHeader();
        columnHeader9 = new ColumnHeader();
        listViewWorkingFileInfos = new ListView();
        columnHeader1 = new ColumnHeader();
        columnHeader2 = new ColumnHeader();
        columnHeader3 = new ColumnHeader();
        contextMenuStripListViewWorkingFileInfos = new ContextMenuStrip(components);
        createInvoiceFileWorkingToolStripMenuItem = new ToolStripMenuItem();
        toolStripSeparator3 = new ToolStripSeparator();
        moveToWorkingInvoiceDirectoryOutput = new ToolStripMenuItem();
        labelInput = new Label();
        labelWorking = new Label();
        labelOutput = new Label();
        toolStripTop.SuspendLayout();
        statusStripButtom.SuspendLayout();
        contextMenuStripListViewInputFileInfos.SuspendLayout();
        tableLayoutPanel1.SuspendLayout();
        contextMenuStripListViewWorkingFileInfos.SuspendLayout();
        SuspendLayout();
        // 
        // menuStripTop
        // 
        menuStripTop.Items.AddRange(new ToolStripItem[] { fileToolStripMenuItem, helpToolStripMenuItem });
        menuStripTop.Location = new Point(0, 0);
        menuStripTop.Name = "menuStripTop";
        menuStripTop.Size = new Size(1008, 24);
        menuStripTop.TabIndex = 0;
        menuStripTop.Text = "menuStrip1";
        // 
        // fileToolStripMenuItem
        // 
        fileToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { quitToolStripMenuItem });
        fileToolStripMenuItem.Name = "fileToolStripMenuItem";
        fileToolStripMenuItem.Size = new Size(46, 20);
        fileToolStripMenuItem.Text = "&Datei";
        // 
        // quitToolStripMenuItem
        // 
        quitToolStripMenuItem.Name = "quitToolStripMenuItem";
        quitToolStripMenuItem.Size = new Size(120, 22);
        quitToolStripMenuItem.Text = "&Beenden";
        quitToolStripMenuItem.Click += quitToolStripMenuItem_Click;
        // 
        // helpToolStripMenuItem
        // 
        helpToolStripMenuItem.Name = "helpToolStripMenuItem";
        helpToolStripMenuItem.Size = new Size(24, 20);
        helpToolStripMenuItem.Text = "&?";
        helpToolStripMenuItem.Click += helpToolStripMenuItem_Click;
        // 
        // toolStripTop
        // 
        toolStripTop.Items.AddRange(new ToolStripItem[] { newToolStripButton, openToolStripButton, saveToolStripButton, printToolStripButton, toolStripSeparator, cutToolStripButton, copyToolStripButton, pasteToolStripButton, toolStripButtonInvoiceDirectoryInput, toolStripSeparator1, helpToolStripButton });
        toolStripTop.Location = new Point(0, 24);
        toolStripTop.Name = "toolStripTop";
        toolStripTop.Size = new Size(1008, 25);
        toolStripTop.TabIndex = 1;
        toolStripTop.Text = "toolStrip1";
        // 
        // newToolStripButton
        // 
        newToolStripButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
        newToolStripButton.Image = (Image)resources.GetObject("newToolStripButton.Image");
        newToolStripButton.ImageTransparentColor = Color.Magenta;
        newToolStripButton.Name = "newToolStripButton";
        newToolStripButton.Size = new Size(23, 22);
        newToolStripButton.Text = "&New";
        newToolStripButton.Visible = false;
        // 
        // openToolStripButton
        // 
        openToolStripButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
        openToolStripButton.Image = (Image)resources.GetObject("openToolStripButton.Image");
        openToolStripButton.ImageTransparentColor = Color.Magenta;
        openToolStripButton.Name = "openToolStripButton";
        openToolStripButton.Size = new Size(23, 22);
        openToolStripButton.Text = "&Open";
        openToolStripButton.Visible = false;
        // 
        // saveToolStripButton
        // 
        saveToolStripButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
        saveToolStripButton.Image = (Image)resources.GetObject("saveToolStripButton.Image");
        saveToolStripButton.ImageTransparentColor = Color.Magenta;
        saveToolStripButton.Name = "saveToolStripButton";
        saveToolStripButton.Size = new Size(23, 22);
        saveToolStripButton.Text = "&Speichern";
        saveToolStripButton.Click += saveToolStripButton_Click;
        // 
        // printToolStripButton
        // 
        printToolStripButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
        printToolStripButton.Image = (Image)resources.GetObject("printToolStripButton.Image");
        printToolStripButton.ImageTransparentColor = Color.Magenta;
        printToolStripButton.Name = "printToolStripButton";
        printToolStripButton.Size = new Size(23, 22);
        printToolStripButton.Text = "&Print";
        printToolStripButton.Visible = false;
        // 
        // toolStripSeparator
        // 
        toolStripSeparator.Name = "toolStripSeparator";
        toolStripSeparator.Size = new Size(6, 25);
        // 
        // cutToolStripButton
        // 
        cutToolStripButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
        cutToolStripButton.Image = (Image)resources.GetObject("cutToolStripButton.Image");
        cutToolStripButton.ImageTransparentColor = Color.Magenta;
        cutToolStripButton.Name = "cutToolStripButton";
        cutToolStripButton.Size = new Size(23, 22);
        cutToolStripButton.Text = "C&ut";
        cutToolStripButton.Visible = false;
        // 
        // copyToolStripButton
        // 
        copyToolStripButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
        copyToolStripButton.Image = (Image)resources.GetObject("copyToolStripButton.Image");
        copyToolStripButton.ImageTransparentColor = Color.Magenta;
        copyToolStripButton.Name = "copyToolStripButton";
        copyToolStripButton.Size = new Size(23, 22);
        copyToolStripButton.Text = "&Copy";
        copyToolStripButton.Visible = false;
        // 
        // pasteToolStripButton
        // 
        pasteToolStripButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
        pasteToolStripButton.Image = (Image)resources.GetObject("pasteToolStripButton.Image");
        pasteToolStripButton.ImageTransparentColor = Color.Magenta;
        pasteToolStripButton.Name = "pasteToolStripButton";
        pasteToolStripButton.Size = new Size(23, 22);
        pasteToolStripButton.Text = "&Paste";
        pasteToolStripButton.Visible = false;
        // 
        // toolStripButtonInvoiceDirectoryInput
        // 
        toolStripButtonInvoiceDirectoryInput.DisplayStyle = ToolStripItemDisplayStyle.Image;
        toolStripButtonInvoiceDirectoryInput.Image = Properties.Resources.folder_into;
        toolStripButtonInvoiceDirectoryInput.ImageTransparentColor = Color.Magenta;
        toolStripButtonInvoiceDirectoryInput.Name = "toolStripButtonInvoiceDirectoryInput";
        toolStripButtonInvoiceDirectoryInput.Size = new Size(23, 22);
        toolStripButtonInvoiceDirectoryInput.Text = "Auswahl Rechnungsordner (Input)";
        toolStripButtonInvoiceDirectoryInput.Click += toolStripButtonInvoiceDirectoryInput_Click;
        // 
        // toolStripSeparator1
        // 
        toolStripSeparator1.Name = "toolStripSeparator1";
        toolStripSeparator1.Size = new Size(6, 25);
        // 
        // helpToolStripButton
        // 
        helpToolStripButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
        helpToolStripButton.Image = Properties.Resources._16;
        helpToolStripButton.ImageTransparentColor = Color.Magenta;
        helpToolStripButton.Name = "helpToolStripButton";
        helpToolStripButton.Size = new Size(23, 22);
        helpToolStripButton.Text = "Lizenzen";
        helpToolStripButton.Click += helpToolStripButton_Click;
        // 
        // statusStripButtom
        // 
        statusStripButtom.Items.AddRange(new ToolStripItem[] { toolStripStatusLabelLicenseKey, toolStripStatusLabelChatGptApiKey });
        statusStripButtom.Location = new Point(0, 707);
        statusStripButtom.Name = "statusStripButtom";
        statusStripButtom.Size = new Size(1008, 22);
        statusStripButtom.TabIndex = 2;
        statusStripButtom.Text = "statusStrip1";
        // 
        // toolStripStatusLabelLicenseKey
        // 
        toolStripStatusLabelLicenseKey.Name = "toolStripStatusLabelLicenseKey";
        toolStripStatusLabelLicenseKey.Size = new Size(65, 17);
        toolStripStatusLabelLicenseKey.Text = "LicenseKey";
        // 
        // toolStripStatusLabelChatGptApiKey
        // 
        toolStripStatusLabelChatGptApiKey.Name = "toolStripStatusLabelChatGptApiKey";
        toolStripStatusLabelChatGptApiKey.Size = new Size(88, 17);
        toolStripStatusLabelChatGptApiKey.Text = "ChatGptApiKey";
        // 
        // listViewInputFileInfos
        // 
        listViewInputFileInfos.AllowDrop = true;
        listViewInputFileInfos.Columns.AddRange(new ColumnHeader[] { columnHeaderPercentInfo, columnHeaderName, columnHeaderIsInvoice });
        tableLayoutPanel1.SetColumnSpan(listViewInputFileInfos, 3);
        listViewInputFileInfos.ContextMenuStrip = contextMenuStripListViewInputFileInfos;
        listViewInputFileInfos.Dock = DockStyle.Fill;
        listViewInputFileInfos.FullRowSelect = true;
        listViewInputFileInfos.GridLines = true;
        listViewInputFileInfos.HideSelection = false;
        listViewInputFileInfos.Location = new Point(3, 55);
        listViewInputFileInfos.Name = "listViewInputFileInfos";
        listViewInputFileInfos.Size = new Size(1002, 178);
        listViewInputFileInfos.TabIndex = 3;
        listViewInputFileInfos.UseCompatibleStateImageBehavior = false;
        listViewInputFileInfos.View = View.Details;
        // 
        // columnHeaderPercentInfo
        // 
        columnHeaderPercentInfo.Text = "Fortschritt";
        columnHeaderPercentInfo.Width = 0;
        // 
        // columnHeaderName
        // 
        columnHeaderName.Text = "Dateiname";
        columnHeaderName.Width = 500;
        // 
        // columnHeaderIsInvoice
        // 
        columnHeaderIsInvoice.Text = "eRechnung";
        columnHeaderIsInvoice.Width = 100;
        // 
        // contextMenuStripListViewInputFileInfos
        // 
        contextMenuStripListViewInputFileInfos.Items.AddRange(new ToolStripItem[] { createInvoiceFileInputToolStripMenuItem, toolStripSeparator2, moveToInputInvoiceDirectoryOutputToolStripMenuItem });
        contextMenuStripListViewInputFileInfos.Name = "contextMenuStripListViewFileInfos";
        contextMenuStripListViewInputFileInfos.Size = new Size(337, 54);
        // 
        // createInvoiceFileInputToolStripMenuItem
        // 
        createInvoiceFileInputToolStripMenuItem.Name = "createInvoiceFileInputToolStripMenuItem";
        createInvoiceFileInputToolStripMenuItem.Size = new Size(336, 22);
        createInvoiceFileInputToolStripMenuItem.Text = "In eRechnung Bearbeitung verschieben (Working)";
        createInvoiceFileInputToolStripMenuItem.Click += createInvoiceFileInputToolStripMenuItem_Click;
        // 
        // toolStripSeparator2
        // 
        toolStripSeparator2.Name = "toolStripSeparator2";
        toolStripSeparator2.Size = new Size(286, 6);
        // 
        // moveToInputInvoiceDirectoryOutputToolStripMenuItem
        // 
        moveToInputInvoiceDirectoryOutputToolStripMenuItem.Name = "moveToInputInvoiceDirectoryOutputToolStripMenuItem";
        moveToInputInvoiceDirectoryOutputToolStripMenuItem.Size = new Size(289, 22);
        moveToInputInvoiceDirectoryOutputToolStripMenuItem.Text = "Verschiebe in Rechnungsordner (Output)";
        moveToInputInvoiceDirectoryOutputToolStripMenuItem.Click += moveToInputInvoiceDirectoryOutputToolStripMenuItem_Click;
        // 
        // labelInvoiceDirectoryInput
        // 
        labelInvoiceDirectoryInput.AutoSize = true;
        labelInvoiceDirectoryInput.Dock = DockStyle.Fill;
        labelInvoiceDirectoryInput.Location = new Point(3, 0);
        labelInvoiceDirectoryInput.Name = "labelInvoiceDirectoryInput";
        labelInvoiceDirectoryInput.Padding = new Padding(3);
        labelInvoiceDirectoryInput.Size = new Size(194, 26);
        labelInvoiceDirectoryInput.TabIndex = 4;
        labelInvoiceDirectoryInput.Text = "Rechnungsordner:";
        // 
        // textBoxInvoiceDirectoryInput
        // 
        textBoxInvoiceDirectoryInput.Dock = DockStyle.Fill;
        textBoxInvoiceDirectoryInput.Location = new Point(203, 3);
        textBoxInvoiceDirectoryInput.Name = "textBoxInvoiceDirectoryInput";
        textBoxInvoiceDirectoryInput.Size = new Size(602, 20);
        textBoxInvoiceDirectoryInput.TabIndex = 5;
        // 
        // tableLayoutPanel1
        // 
        tableLayoutPanel1.ColumnCount = 3;
        tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 200F));
        tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
        tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 200F));
        tableLayoutPanel1.Controls.Add(listViewOutputFileInfos, 0, 6);
        tableLayoutPanel1.Controls.Add(listViewWorkingFileInfos, 0, 4);
        tableLayoutPanel1.Controls.Add(labelInvoiceDirectoryInput, 0, 0);
        tableLayoutPanel1.Controls.Add(textBoxInvoiceDirectoryInput, 1, 0);
        tableLayoutPanel1.Controls.Add(listViewInputFileInfos, 0, 2);
        tableLayoutPanel1.Controls.Add(labelInput, 0, 1);
        tableLayoutPanel1.Controls.Add(labelWorking, 0, 3);
        tableLayoutPanel1.Controls.Add(labelOutput, 0, 5);
        tableLayoutPanel1.Dock = DockStyle.Fill;
        tableLayoutPanel1.Location = new Point(0, 49);
        tableLayoutPanel1.Name = "tableLayoutPanel1";
        tableLayoutPanel1.RowCount = 8;
        tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 26F));
        tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 26F));
        tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 33.33333F));
        tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 26F));
        tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 33.33333F));
        tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 26F));
        tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 33.33333F));
        tableLayoutPanel1.RowStyles.Add(new RowStyle());
        tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
        tableLayoutPanel1.Size = new Size(1008, 658);
        tableLayoutPanel1.TabIndex = 0;
        // 
        // listViewOutputFileInfos
        // 
        listViewOutputFileInfos.AllowDrop = true;
        listViewOutputFileInfos.Columns.AddRange(new ColumnHeader[] { columnHeader7, columnHeader8, columnHeader9 });
        tableLayoutPanel1.SetColumnSpan(listViewOutputFileInfos, 3);
        listViewOutputFileInfos.Dock = DockStyle.Fill;
        listViewOutputFileInfos.FullRowSelect = true;
        listViewOutputFileInfos.GridLines = true;
        listViewOutputFileInfos.HideSelection = false;
        listViewOutputFileInfos.Location = new Point(3, 475);
        listViewOutputFileInfos.Name = "listViewOutputFileInfos";
        listViewOutputFileInfos.Size = new Size(1002, 178);
        listViewOutputFileInfos.TabIndex = 14;
        listViewOutputFileInfos.UseCompatibleStateImageBehavior = false;
        listViewOutputFileInfos.View = View.Details;
        listViewOutputFileInfos.DoubleClick += listViewOutputFileInfos_DoubleClick;
        // 
        // columnHeader7
        // 
        columnHeader7.Text = "Fortschritt";
        columnHeader7.Width = 0;
        // 
        // columnHeader8
        // 
        columnHeader8.Text = "Dateiname";
        columnHeader8.Width = 500;
        // 
        // columnHeader9
        // 
        columnHeader9.Text = "eRechnung";
        columnHeader9.Width = 100;
        // 
        // listViewWorkingFileInfos
        // 
        listViewWorkingFileInfos.AllowDrop = true;
        listViewWorkingFileInfos.Columns.AddRange(new ColumnHeader[] { columnHeader1, columnHeader2, columnHeader3 });
        tableLayoutPanel1.SetColumnSpan(listViewWorkingFileInfos, 3);
        listViewWorkingFileInfos.ContextMenuStrip = contextMenuStripListViewWorkingFileInfos;
        listViewWorkingFileInfos.Dock = DockStyle.Fill;
        listViewWorkingFileInfos.FullRowSelect = true;
        listViewWorkingFileInfos.GridLines = true;
        listViewWorkingFileInfos.HideSelection = false;
        listViewWorkingFileInfos.Location = new Point(3, 265);
        listViewWorkingFileInfos.Name = "listViewWorkingFileInfos";
        listViewWorkingFileInfos.Size = new Size(1002, 178);
        listViewWorkingFileInfos.TabIndex = 13;
        listViewWorkingFileInfos.UseCompatibleStateImageBehavior = false;
        listViewWorkingFileInfos.View = View.Details;
        listViewWorkingFileInfos.DoubleClick += listViewWorkingFileInfos_DoubleClick;
        // 
        // columnHeader1
        // 
        columnHeader1.Text = "Fortschritt";
        columnHeader1.Width = 0;
        // 
        // columnHeader2
        // 
        columnHeader2.Text = "Dateiname";
        columnHeader2.Width = 500;
        // 
        // columnHeader3
        // 
        columnHeader3.Text = "eRechnung";
        columnHeader3.Width = 100;
        // 
        // contextMenuStripListViewWorkingFileInfos
        // 
        contextMenuStripListViewWorkingFileInfos.Items.AddRange(new ToolStripItem[] { createInvoiceFileWorkingToolStripMenuItem, toolStripSeparator3, moveToWorkingInvoiceDirectoryOutput });
        contextMenuStripListViewWorkingFileInfos.Name = "contextMenuStripListViewFileInfos";
        contextMenuStripListViewWorkingFileInfos.Size = new Size(290, 54);
        // 
        // createInvoiceFileWorkingToolStripMenuItem
        // 
        createInvoiceFileWorkingToolStripMenuItem.Name = "createInvoiceFileWorkingToolStripMenuItem";
        createInvoiceFileWorkingToolStripMenuItem.Size = new Size(289, 22);
        createInvoiceFileWorkingToolStripMenuItem.Text = "Überprüfe und Erstelle eRechnung";
        createInvoiceFileWorkingToolStripMenuItem.Click += createInvoiceFileWorkingToolStripMenuItem_Click;
        // 
        // toolStripSeparator3
        // 
        toolStripSeparator3.Name = "toolStripSeparator3";
        toolStripSeparator3.Size = new Size(286, 6);
        // 
        // moveToWorkingInvoiceDirectoryOutput
        // 
        moveToWorkingInvoiceDirectoryOutput.Name = "moveToWorkingInvoiceDirectoryOutput";
        moveToWorkingInvoiceDirectoryOutput.Size = new Size(289, 22);
        moveToWorkingInvoiceDirectoryOutput.Text = "Verschiebe in Rechnungsordner (Output)";
        moveToWorkingInvoiceDirectoryOutput.Click += moveToWorkingInvoiceDirectoryOutput_Click;
        // 
        // labelInput
        // 
        labelInput.AutoSize = true;
        labelInput.Dock = DockStyle.Fill;
        labelInput.Location = new Point(3, 29);
        labelInput.Margin = new Padding(3);
        labelInput.Name = "labelInput";
        labelInput.Size = new Size(194, 20);
        labelInput.TabIndex = 15;
        labelInput.Text = "Neue Rechnungen (Input):";
        // 
        // labelWorking
        // 
        labelWorking.AutoSize = true;
        labelWorking.Dock = DockStyle.Fill;
        labelWorking.Location = new Point(3, 239);
        labelWorking.Margin = new Padding(3);
        labelWorking.Name = "labelWorking";
        labelWorking.Size = new Size(194, 20);
        labelWorking.TabIndex = 16;
        labelWorking.Text = "Rechnungen in Bearbeitung (Working):";
        // 
        // labelOutput
        // 
        labelOutput.AutoSize = true;
        labelOutput.Dock = DockStyle.Fill;
        labelOutput.Location = new Point(3, 449);
        labelOutput.Margin = new Padding(3);
        labelOutput.Name = "labelOutput";
        labelOutput.Size = new Size(194, 20);
        labelOutput.TabIndex = 17;
        labelOutput.Text = "Fertige Rechnungen (Output):";
        // 
        // MainForm
        // 
        AutoScaleDimensions = new SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        BackColor = Color.White;
        BackgroundImageLayout = ImageLayout.Zoom;
        ClientSize = new Size(1008, 729);
        Controls.Add(tableLayoutPanel1);
        Controls.Add(statusStripButtom);
        Controls.Add(toolStripTop);
        Controls.Add(menuStripTop);
        Icon = (Icon)resources.GetObject("$this.Icon");
        MainMenuStrip = menuStripTop;
        MinimumSize = new Size(1024, 768);
        Name = "MainForm";
        StartPosition = FormStartPosition.CenterScreen;
        Text = "MainForm";
        toolStripTop.ResumeLayout(false);
        toolStripTop.PerformLayout();
        statusStripButtom.ResumeLayout(false);
        statusStripButtom.PerformLayout();
        contextMenuStripListViewInputFileInfos.ResumeLayout(false);
        tableLayoutPanel1.ResumeLayout(false);
        tableLayoutPanel1.PerformLayout();
        contextMenuStripListViewWorkingFileInfos.ResumeLayout(false);
        ResumeLayout(false);
        PerformLayout();
    }

    /// <summary>
    /// All of these are assigned in InitializeComponent, which the constructor calls first. The
    /// null! initializers only keep the compiler from warning before that assignment.
    /// </summary>
    private MenuStrip menuStripTop = null!;
    private ToolStripMenuItem fileToolStripMenuItem = null!;
    private ToolStripMenuItem quitToolStripMenuItem = null!;
    private ToolStrip toolStripTop = null!;
    private StatusStrip statusStripButtom = null!;
    private ToolStripMenuItem helpToolStripMenuItem = null!;
    private ListView listViewInputFileInfos = null!;
    private Label labelInvoiceDirectoryInput = null!;
    private TextBox textBoxInvoiceDirectoryInput = null!;
    private ToolStripButton newToolStripButton = null!;
    private ToolStripButton openToolStripButton = null!;
    private ToolStripButton saveToolStripButton = null!;
    private ToolStripButton printToolStripButton = null!;
    private ToolStripSeparator toolStripSeparator = null!;
    private ToolStripButton cutToolStripButton = null!;
    private ToolStripButton copyToolStripButton = null!;
    private ToolStripButton pasteToolStripButton = null!;
    private ToolStripSeparator toolStripSeparator1 = null!;
    private ToolStripButton helpToolStripButton = null!;
    private ColumnHeader columnHeaderName = null!;
    private ColumnHeader columnHeaderIsInvoice = null!;
    private ToolStripButton toolStripButtonInvoiceDirectoryInput = null!;
    private ToolStripStatusLabel toolStripStatusLabelLicenseKey = null!;
    private ToolStripStatusLabel toolStripStatusLabelChatGptApiKey = null!;
    private ContextMenuStrip contextMenuStripListViewInputFileInfos = null!;
    private ToolStripMenuItem moveToInputInvoiceDirectoryOutputToolStripMenuItem = null!;
    private ToolStripSeparator toolStripSeparator2 = null!;
    private ToolStripMenuItem createInvoiceFileInputToolStripMenuItem = null!;
    private TableLayoutPanel tableLayoutPanel1 = null!;
    private ColumnHeader columnHeaderPercentInfo = null!;
    private ListView listViewWorkingFileInfos = null!;
    private ColumnHeader columnHeader1 = null!;
    private ColumnHeader columnHeader2 = null!;
    private ColumnHeader columnHeader3 = null!;
    private ListView listViewOutputFileInfos = null!;
    private ColumnHeader columnHeader7 = null!;
    private ColumnHeader columnHeader8 = null!;
    private ColumnHeader columnHeader9 = null!;
    private Label labelInput = null!;
    private Label labelWorking = null!;
    private Label labelOutput = null!;
    private ContextMenuStrip contextMenuStripListViewWorkingFileInfos = null!;
    private ToolStripMenuItem createInvoiceFileWorkingToolStripMenuItem = null!;
    private ToolStripSeparator toolStripSeparator3 = null!;
    private ToolStripMenuItem moveToWorkingInvoiceDirectoryOutput = null!;
}
