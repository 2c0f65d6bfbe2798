/*
 * Moves attendee data between the person registration service and Excel through COM interop.
 * Export and template creation start a hidden Excel instance, write a header row whose layout
 * depends on the visible identity types and registration actions, then fill rows and hand the
 * visible workbook to the user. Import opens a chosen file, maps header names back to column
 * positions, builds Person objects row by row, and replaces the service's whole attendee list in
 * one call. The import and export work runs on background tasks, and error messages are sent back
 * to the UI thread through a shared static dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Talrelia.Data;
using Microsoft.Win32;
using Excel = Microsoft.Office.Interop.Excel;
using Action = System.Action;
using System.Runtime.InteropServices;


namespace Talrelia.Modules.PersonRegistrationModule
{
    /// <summary>
    /// Each instance handles one Excel session: Initialise must run first, then CreateTemplateSheet
    /// with optional Populate, or Read, and finally KillExcel to drop the COM references.
    /// </summary>
    class ExcelImportExport
    {
        //Static holder for dispatching of errors messages back the UI thread.
        static private Dispatcher _uiThreadDispatcher;

        /// <summary>
        /// May be null, for example when only a template is made, so every progress update checks
        /// it first.
        /// </summary>
        private IPersonRegistrationViewModel _vm;

        /// <summary>
        /// Excel column numbers start at 1, so 0 means the column is absent. CreateTemplateSheet
        /// sets these for export, and Read sets them from header names for import.
        /// </summary>
        int _handsetColumn = 0;
        int _firstnameColumn = 0;
        int _lastnameColumn = 0;
        int _smartcardColumn = 0;
        int _usernameColumn = 0;
        int _passwordColumn = 0;
        /// <summary>
        /// On export, registration action columns run from here in the order GetRegistrationActions
        /// returns them. Populate depends on that order being the same as it was in
        /// CreateTemplateSheet.
        /// </summary>
        int _firstDynamicColumn = 0;

        /// <summary>
        /// Filled by Initialise and CreateTemplateSheet or Read, and set back to null by KillExcel.
        /// </summary>
        Excel.Application _excelApplication;
        Excel.Workbook _excelWorkbook;
        Excel.Worksheet _excelWorksheet;

        /// <summary>
        /// Used by Show to bring the Excel window in front of the application once it is visible.
        /// </summary>
        [DllImport("user32.dll")]
        static extern bool SetForegroundWindow(IntPtr hwnd);

        // Constructor that lets us set the instance access to the VM.
        public ExcelImportExport(IPersonRegistrationViewModel vm = null)
        {
            // No other setup happens here. Excel is not started until Initialise runs.
            _vm = vm;
        }

        /// <summary>
        /// Runs on the calling thread with no progress reporting. It leaves Excel open with only
        /// the header row so the user can fill it in and import it later.
        /// </summary>
        public static void CreateTemplateSpreadSheet(IPersonRegistration dataService,
                                                     IPersonRegistrationIdentityVisibilityChanger visibilityChanger)
        {
            // Captured before any Excel work so that error boxes raised inside the instance
            // methods can be posted to this thread.
            _uiThreadDispatcher = Dispatcher.CurrentDispatcher;

            ExcelImportExport e = new ExcelImportExport();
            if (e.Initialise())
            {
                e.CreateTemplateSheet(dataService, visibilityChanger);
                e.Show();
                // Passing false only drops the references, so the Excel window that Show revealed
                // stays open for the user.
                e.KillExcel(false);
            }
        }

        /// <summary>
        /// Returns as soon as the task is started. Progress is reported through vm.ProgressText and
        /// ProgressSubText, and completion is shown by clearing ProgressText.
        /// </summary>
        public static void DoExport(IPersonRegistrationViewModel vm, List<Person> persons, IPersonRegistration dataService,
                                    IPersonRegistrationIdentityVisibilityChanger visibilityChanger)
        {
            // This runs on the caller's thread, which is expected to be the UI thread, so the
            // background task can post its message boxes back here.
            _uiThreadDispatcher = Dispatcher.CurrentDispatcher;
            vm.ProgressText = Properties.Resources.Exporting;
            vm.ProgressSubText = Properties.Resources.Initialising;
            
            // The task result is never awaited. Failures inside the instance methods are caught
            // there and shown as message boxes instead of being thrown from the task.
            var t = Task.Factory.StartNew( () => 
            {
                ExcelImportExport e = new ExcelImportExport(vm);
                if (e.Initialise())
                {
                    // CreateTemplateSheet sets the column fields that Populate then uses. If it
                    // fails, those fields stay 0, and Populate's writes to column 0 end up in its
                    // own error handler.
                    e.CreateTemplateSheet(dataService, visibilityChanger);
                    e.Populate(persons, dataService);
                    e.Show();
                    e.KillExcel(false);
                    // Cleared whether or not the writes succeeded, because Populate reports its
                    // own errors.
                    vm.ProgressText = String.Empty;
                }
                else
                    vm.ProgressText = String.Empty;

                return;
            });
        }

        /// <summary>
        /// The persons list is used only to check whether an import would overwrite existing
        /// attendees. The imported people go to dataService.ReplacePeople and are not added to this
        /// list.
        /// </summary>
        public static void DoImport(IPersonRegistrationViewModel vm, List<Person> persons, IPersonRegistration dataService)
        {
            _uiThreadDispatcher = Dispatcher.CurrentDispatcher;

            // With an empty list the import goes ahead without asking. Otherwise answering No
            // leaves everything unchanged.
            if (persons.Count > 0)
            {
                if (MessageBox.Show(Application.Current.MainWindow,
                    Properties.Resources.AttendeeListNotEmpty,
                    Properties.Resources.Import,
                    MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                {
                    return;
                }
            }

            // The dialog runs on the calling thread before any background work starts. The chosen
            // file name is then captured by the task's lambda.
            Microsoft.Win32.OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "Excel Files (*.xlsx, *.xls, *.csv)|*.xlsx;*.xls;*.csv";
            dialog.Title = Properties.Resources.ImportExcelFileDialogTitle;

            // ShowDialog returns a nullable bool, so cancelling or closing the dialog (false or
            // null) skips the import without setting any progress text.
            if (dialog.ShowDialog() == true)
            {
                vm.ProgressText = Properties.Resources.Importing;
                vm.ProgressSubText = Properties.Resources.Initialising;

                var t = Task.Factory.StartNew(() =>
                {
                    ExcelImportExport e = new ExcelImportExport(vm);
                    if (e.Initialise(dialog.FileName))
                    {
                        // Read reports its own errors, closes Excel itself after taking the cell
                        // values, and passes the result to dataService.
                        e.Read(dataService);
                        // After Read, the fields are already null when Read reached its own
                        // KillExcel(true), so this call then does nothing more.
                        e.KillExcel(false);
                        return;
                    }
                    else
                    {
                        // Initialise has already posted the error box, so only the progress
                        // display is reset here.
                        vm.ProgressText = String.Empty;
                        return;
                    }
                });
            }
        }

        // Brings excel into the foreground.
        void Show()
        {
            // Excel was started hidden by Initialise, so the user only sees the workbook once all
            // cells have been written.
            _excelApplication.Visible = true;
            // Hwnd gives the Excel main window handle as an int, which is wrapped in an IntPtr for
            // the native call.
            SetForegroundWindow(new IntPtr(_excelApplication.Hwnd));
        }

        // Write all the data to the spreadsheet.

        void Populate(List<Person> persons, IPersonRegistration dataService)
        {
            // Errors are caught for the whole write, so a failure partway through leaves the rows
            // written so far in the sheet.
            try
            {
                if (_vm != null)
                {
                    _vm.ProgressSubText = Properties.Resources.WritingSpreadsheet;
                }

                // Beware of off-by-one errors!  Excel indexes start at '1', not zero.
                // And remember rows start *below* the header that contains the column names.

                int row = 1;
                // Example: the first person is written to row 2 and the third to row 4, under the
                // header row from CreateTemplateSheet.
                foreach (Person person in persons)
                {
                    row++;  // Leave the first row for column names.

                    // Handsets.  Write if it may be required.
                    if (_handsetColumn != 0)
                    {
                        // Only the active identity of each type is exported. A person with no
                        // active handset identity leaves that cell blank.
                        HandsetIndexIdentity i = (HandsetIndexIdentity)person.GetActiveIdentity(typeof(HandsetIndexIdentity));
                        if (i != null)
                            _excelWorksheet.Cells[row, _handsetColumn] = i.HandsetIndex;
                    }

                    // First, last name.  Always write.
                    _excelWorksheet.Cells[row, _firstnameColumn] = person.FirstName;
                    _excelWorksheet.Cells[row, _lastnameColumn] = person.LastName;

                    // Smartcards.  Write if it may be required.
                    if (_smartcardColumn != 0)
                    {
                        SmartcardIdentity i = (SmartcardIdentity)person.GetActiveIdentity(typeof(SmartcardIdentity));
                        if (i != null)
                            _excelWorksheet.Cells[row, _smartcardColumn] = i.SmartcardUid;
                    }

                    // Username / Password.  Write if it may be required.
                    if (_usernameColumn != 0)
                    {
                        UsernamePasswordIdentity i = (UsernamePasswordIdentity)person.GetActiveIdentity(typeof(UsernamePasswordIdentity));
                        if (i != null)
                        {
                            _excelWorksheet.Cells[row, _usernameColumn] = i.Username;
                            // The password column is only assigned together with the username
                            // column, so it is known to be set here.
                            _excelWorksheet.Cells[row, _passwordColumn] = i.Password;
                        }
                    }

                    // Registration actions.
                    int column = _firstDynamicColumn;

                    // Every action takes one column whether or not this person answered it, so
                    // later actions stay lined up with their headers.
                    foreach (RegistrationAction regAction in dataService.GetRegistrationActions())
                    {
                        // Find the response that is for this action and (maybe) write it to
                        // the row/column that is for that registration action.

                        // We use FirstOrDefault() to mean "if person has answered this question".

                        string value = person.Responses.Where(r => r.ActionId == regAction.ActionId).Select(r => r.Value).FirstOrDefault();
                        if (value != null)
                            _excelWorksheet.Cells[row, column] = value;

                        column++;
                    }
                }

                // Column widths are fitted to the written data once, after all rows, rather than
                // per row.
                _excelWorksheet.UsedRange.EntireColumn.AutoFit();
            }
            catch (Exception ex)
            {
                // This runs on a background task during export, so the message box is posted to
                // the UI dispatcher instead of being shown directly.
                _uiThreadDispatcher.BeginInvoke((Action)(() =>
                    MessageBox.Show(Application.Current.MainWindow,
                                    Properties.Resources.UnexpectedExcelError + ": " + ex.Message,
                                    Properties.Resources.ImportFailed,
                                    MessageBoxButton.OK, MessageBoxImage.Error)));

                if (_vm != null)
                    _vm.ProgressText = String.Empty;
            }
        }


        // Start excel and open / create the workbook.

        bool Initialise(String filename = "")
        {
            // The filename defaults to the empty string for a new workbook. For import it is the
            // path the user picked in the dialog.
            if (_vm != null)
                _vm.ProgressSubText = Properties.Resources.StartingExcel;

            try
            {
                // Get a new workbook.
                _excelApplication = (Excel.Application)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")));
                // Stays hidden while cells are written or read. Only Show makes it visible.
                _excelApplication.Visible = false;

                // When given the chosen file, Workbooks.Add creates the new workbook from that
                // file, so its first sheet carries the data to import.
                _excelWorkbook = _excelApplication.Workbooks.Add(filename);

                return true;
            }
            catch
            {
                _uiThreadDispatcher.BeginInvoke((Action)(
                    () => MessageBox.Show(Application.Current.MainWindow,
                                          Properties.Resources.YouMustInstallExcel,
                                          Properties.Resources.Error,
                                          MessageBoxButton.OK,
                                          MessageBoxImage.Error)));
                return false;
            }
        }


        // Write the column headers into the spreadsheet so that the user has some clue as to what each
        // column is for and is able to specify familiar names when importing the data back in later.
        // The _xxxxColumn member variables are set once we know what columns need to be written.

        void CreateTemplateSheet(IPersonRegistration dataService, IPersonRegistrationIdentityVisibilityChanger visibilityChanger)
        {
            // Example of the resulting layout with handset, smartcard and username identities all
            // visible: handset 1, first name 2, last name 3, smartcard 4, username 5, password 6,
            // and actions from 7.
            try
            {
                // Interop sheet indexes start at 1, so this is the workbook's first sheet.
                _excelWorksheet = (Excel.Worksheet)_excelWorkbook.Worksheets[1];

                // By default, Excel aligns right all data that is interpreted as a number.  Therefore after
                // performing an export and then re-importing, the same data will end up being aligned left or right
                // depending upon whether or not it has been interpreted as text or a number.
                // Hence lets align everything left as that is how the data looks in the actual ViewModel.
                _excelWorksheet.Cells.Columns.HorizontalAlignment = Excel.Constants.xlLeft;

                // Only the type in each tuple is checked. The Boolean is ignored, so an identity
                // type is exported if it appears in the list at all.
                List<Tuple<Type, Boolean>> visiblesAndOptionals = visibilityChanger.GetValidIdentityTypes();

                // Use the 'visiblesAndOptionals' to decide which fields will be exported.
                // Our loop is our column index that will be incremented appropriately for
                // all the fields that don't appear in 'visiblesAndOptionals'.

                int column = 1;

                if (visiblesAndOptionals.FirstOrDefault(o => o.Item1 == typeof(HandsetIndexIdentity)) != null)
                {
                    // The post-increment assigns the current column and moves the counter on, so
                    // absent identity types leave no gaps.
                    _handsetColumn = column++;
                    _excelWorksheet.Cells[1, _handsetColumn] = Properties.Resources.Handset;
                }

                _firstnameColumn = column++;
                // These header strings come from resources, and Read matches headers by the same
                // strings, so an exported sheet imports back without renaming.
                _excelWorksheet.Cells[1, _firstnameColumn] = Properties.Resources.FirstName;

                _lastnameColumn = column++;
                _excelWorksheet.Cells[1, _lastnameColumn] = Properties.Resources.LastName;

                if (visiblesAndOptionals.FirstOrDefault(o => o.Item1 == typeof(SmartcardIdentity)) != null)
                {
                    _smartcardColumn = column++;
                    _excelWorksheet.Cells[1, _smartcardColumn] = Properties.Resources.SmartCard;
                }

                if (visiblesAndOptionals.FirstOrDefault(o => o.Item1 == typeof(UsernamePasswordIdentity)) != null)
                {
                    _usernameColumn = column++;
                    _excelWorksheet.Cells[1, _usernameColumn] = Properties.Resources.UserName;
                    // Username and password always get neighbouring columns.
                    _passwordColumn = column++;
                    _excelWorksheet.Cells[1, _passwordColumn] = Properties.Resources.Password;
                }

                // Registration actions.

                _firstDynamicColumn = column;

                foreach (RegistrationAction regAction in dataService.GetRegistrationActions())
                {
                    // Action names become the headers. On import they are matched back to actions
                    // by exact name.
                    _excelWorksheet.Cells[1, column++] = regAction.Name;
                }

                // UsedRange covers only the header row at this point, so only the headers are made
                // bold.
                _excelWorksheet.UsedRange.Font.Bold = true;
                _excelWorksheet.UsedRange.EntireColumn.AutoFit();

                // Set the columns to text display.
                // This stops the potential hassle where a value may be imported by the user that
                // happens to be '123e4', for instance.  Treating that needlessly as a number could converted
                // it to its exponential value.

                _excelWorksheet.UsedRange.EntireColumn.NumberFormat = "@";

                // The handset column uses the general number format.
                if (_handsetColumn != 0)
                {
                    // The format name comes from Excel's international settings because the name
                    // of the General format depends on the installed language.
                    string generalFormat = _excelWorkbook.Application.International[Excel.XlApplicationInternational.xlGeneralFormatName];
                    // Handset indexes are kept as numbers here, while Read still reads them as
                    // text and parses them with Int32.TryParse.
                    _excelWorksheet.Cells[1, _handsetColumn].EntireColumn.NumberFormat = generalFormat;
                }
            }
            catch (Exception e)
            {
                // Failures are only reported. The caller still goes on to Populate and Show with
                // whatever columns were set.
                _uiThreadDispatcher.BeginInvoke((Action)(() =>
                    MessageBox.Show(Application.Current.MainWindow,
                                    Properties.Resources.UnexpectedExcelError + ": " + e.Message,
                                    Properties.Resources.ImportFailed,
                                    MessageBoxButton.OK, MessageBoxImage.Error)));
            }

        }


        // Marshall Excel.

        void KillExcel(bool closeExcelCompletely)
        {
            // Clears only this instance's references. Whether Excel itself closes depends on the
            // flag.
            _excelWorksheet = null;

            if (_excelWorkbook != null)
            {
                // With true the workbook is closed without saving and Excel quits. Callers use
                // true during import once the data has been copied or the import has failed.
                if (closeExcelCompletely == true)
                    ((Excel._Workbook)_excelWorkbook).Close(false, false, Type.Missing);

                _excelWorkbook = null;
            }

            if (_excelApplication != null)
            {
                if (closeExcelCompletely == true)
                    _excelApplication.Quit();

                _excelApplication = null;
            }
        }


        // Read the entire spreadsheet into Person objects.

        void Read(IPersonRegistration dataService)
        {
            // The steps are: map header names to columns, check that both name columns exist, copy
            // all values into memory and close Excel, build and validate each Person, then replace
            // the whole attendee list. Any early return leaves the existing attendees as they
            // were.
            try
            {
                _excelWorksheet = (Excel.Worksheet)_excelWorkbook.Sheets[1];
                if (_vm != null)
                    _vm.ProgressSubText = Properties.Resources.ReadingSpreadSheet;

                // Read the column headers and establish what columns we have and what they are for
                // by determining their name.

                Dictionary<int, RegistrationAction> regActionColumns = new Dictionary<int, RegistrationAction>();

                // Header cells are read one at a time through COM across the used columns. The
                // data rows are read later in a single bulk copy.
                int numberOfColumns = _excelWorksheet.UsedRange.Columns.Count;
                try
                {
                    for (int column = 1; column <= numberOfColumns; column++)
                    {
                        // Value2 is the raw cell value without formatting, read as dynamic because
                        // it may be a string, a double or null.
                        dynamic o = _excelWorksheet.Cells[1, column].Value2;

                        if (o != null)
                        {
                            if (o.ToString() != string.Empty)
                            {
                                string cellString = o.ToString();

                                // Matching is exact and case sensitive against the resource
                                // strings. If two headers share a name, the later column wins for
                                // the fixed fields.
                                if (cellString == Properties.Resources.Handset)
                                    _handsetColumn = column;
                                else if (cellString == Properties.Resources.FirstName)
                                    _firstnameColumn = column;
                                else if (cellString == Properties.Resources.LastName)
                                    _lastnameColumn = column;
                                else if (cellString == Properties.Resources.UserName)
                                    _usernameColumn = column;
                                else if (cellString == Properties.Resources.Password)
                                    _passwordColumn = column;
                                else if (cellString == Properties.Resources.SmartCard)
                                    _smartcardColumn = column;
                                else
                                {
                                    // If the column name doesn't match, hopefully it matches a registration action.
                                    RegistrationAction action = dataService.GetRegistrationActions().FirstOrDefault(a => a.Name == cellString);
                                    {
                                        // The dictionary is keyed by column, so two headers with
                                        // the same action name map both columns to that action
                                        // rather than clashing.
                                        if (action != null)  // Belt and braces, the column may be invalid but with random meta-data.
                                            regActionColumns.Add(column, action);
                                    }
                                }
                            }
                        }
                    }
                }
                catch ( Exception ex )
                {
                    _uiThreadDispatcher.BeginInvoke((Action)(() =>
                        MessageBox.Show(Application.Current.MainWindow,
                                        Properties.Resources.UnexpectedImportErrorFirstRow + ": " + ex.Message,
                                        Properties.Resources.ImportFailed,
                                        MessageBoxButton.OK, MessageBoxImage.Error)));
                    
                    if (_vm != null)
                        _vm.ProgressText = String.Empty;

                    // Excel is closed completely here, since nothing is shown to the user on
                    // import.
                    KillExcel(true);
                    return;
                }

                // First and last name are required fields.

                if (_firstnameColumn == 0 || _lastnameColumn == 0)
                {
                    _uiThreadDispatcher.BeginInvoke((Action)(() =>
                        MessageBox.Show(Application.Current.MainWindow,
                                        Properties.Resources.InvalidFormatFirstNameLastName,
                                        Properties.Resources.ImportFailed,
                                        MessageBoxButton.OK, MessageBoxImage.Error)));

                    if ( _vm != null)
                        _vm.ProgressText = String.Empty;

                    KillExcel(true);
                    return;
                }

                // Read the import file line by line.
                
                List<Person> newPeople = new List<Person>();

                // Row 1 is the header, so this count is also the last data row index used below.
                int numberOfRows = _excelWorksheet.UsedRange.Rows.Count;

                // Value2 of a multi-cell range is a 1-based two-dimensional array, so the row and
                // column numbers found above index it directly.
                object[,] rawValues = _excelWorksheet.UsedRange.Value2;
                // Excel can be closed before the rows are processed because all later reads use
                // rawValues.
                KillExcel(true);

                // Declared outside the loop so the catch below can report which row failed.
                int row = 2;
                try
                {
                    for (row = 2; row <= numberOfRows; row++)
                    {
                        // A row counts as data only if a name, a parsed identity, a username or an
                        // action response is present. Fully blank rows are skipped without error.
                        bool lineIsNotEmpty = false;        // Mark if lines contain data or are potentially empty lines.

                        // First and last name are required fields.
                    
                        string firstname = GetCellValue(rawValues, row, _firstnameColumn);
                        string lastname = GetCellValue(rawValues, row, _lastnameColumn);

                        // Either name alone is enough to keep the row. Missing names are left to
                        // Person.Validate.
                        if (!String.IsNullOrEmpty(firstname) || !String.IsNullOrEmpty(lastname))
                            lineIsNotEmpty = true;

                        // Create a person object to add stuff to.

                        Person person = new Person() { FirstName = firstname, LastName = lastname };

                        // Add in the handset id.

                        if (_handsetColumn != 0)
                        {
                            String cellString = GetCellValue(rawValues, row, _handsetColumn);
                            if (!String.IsNullOrEmpty(cellString))
                            {
                                Int32 handsetIndex;
                                // A value that is not an integer, such as "12a" or "3.5", stops
                                // the whole import, and ReplacePeople is never called.
                                if (Int32.TryParse(cellString, out handsetIndex))
                                {
                                    lineIsNotEmpty = true;
                                    person.Identities.Add(new HandsetIndexIdentity() { HandsetIndex = handsetIndex, IsActive = true });
                                }
                                else
                                {
                                    // The lambda captures row, firstname and lastname. The method
                                    // returns right after posting, so their values are the same
                                    // when the box is shown.
                                    _uiThreadDispatcher.BeginInvoke((Action)(() =>
                                        MessageBox.Show(Application.Current.MainWindow,
                                                        string.Format(Properties.Resources.ImportErrorHandsetId, firstname, lastname, row),
                                                        Properties.Resources.ImportFailed,
                                                        MessageBoxButton.OK, MessageBoxImage.Error)));

                                    if (_vm != null)
                                        _vm.ProgressText = String.Empty;
                                    
                                    return;
                                }
                            }
                        }

                        // Add in the SmartCard(s).

                        if (_smartcardColumn != 0)
                        {
                            String cellString = GetCellValue(rawValues, row, _smartcardColumn);
                            if (!String.IsNullOrEmpty(cellString))
                            {
                                Int32 smartcardUid;
                                // Smartcard values are parsed as Int32 in the same way, and a
                                // value that does not parse also stops the import.
                                if (Int32.TryParse(cellString, out smartcardUid))
                                {
                                    lineIsNotEmpty = true;
                                    person.Identities.Add(new SmartcardIdentity() { SmartcardUid = smartcardUid, IsActive = true });
                                }
                                else
                                {
                                    _uiThreadDispatcher.BeginInvoke((Action)(() =>
                                        MessageBox.Show(Application.Current.MainWindow,
                                                        string.Format(Properties.Resources.ImportErrorSmartcardId, firstname, lastname, row),
                                                        Properties.Resources.ImportFailed,
                                                        MessageBoxButton.OK, MessageBoxImage.Error)));

                                    if (_vm != null)
                                        _vm.ProgressText = String.Empty;

                                    return;
                                }
                            }
                        }

                        // Add in the username / password.

                        // Note: We set the password to an empty string if the column exists but can't
                        // be read for any reason.

                        if (_usernameColumn != 0)
                        {
                            // A password alone does not mark the row as data and adds no identity
                            // unless a username is present.
                            String username = GetCellValue(rawValues, row, _usernameColumn);

                            if (!String.IsNullOrEmpty(username))
                            {
                                lineIsNotEmpty = true;
                                string password = String.Empty;

                                if (_passwordColumn != 0)
                                {
                                    password = GetCellValue(rawValues, row, _passwordColumn);
                                    // A blank password cell gives null from GetCellValue, and it
                                    // is stored as an empty string instead.
                                    if (password == null)
                                        password = String.Empty;
                                }
                                person.Identities.Add(new UsernamePasswordIdentity() { Username = username, Password = password, IsActive = true });
                            }
                        }

                        // Add in the registration actions.

                        foreach (KeyValuePair<Int32, RegistrationAction> r in regActionColumns)
                        {
                            String cellString = GetCellValue(rawValues, row, r.Key);

                            if (!String.IsNullOrEmpty(cellString))
                            {
                                lineIsNotEmpty = true;

                                RegistrationResponse response = new RegistrationResponse()
                                                                    {
                                                                        ResponseId = 0,
                                                                        ActionId = r.Value.ActionId,
                                                                        Value = cellString,
                                                                        TimeCreated = DateTime.Now
                                                                    };

                                person.Responses.Add(response);
                            }
                        }

                        if (lineIsNotEmpty)
                        {
                            // Validation is switched on before Validate is called. The error text
                            // shown below comes from person.Error.
                            person.ActivateValidation();

                            // The first invalid row stops the import, so either every non-empty
                            // row is accepted or none are sent to the service.
                            if (!person.Validate(dataService.GetRegistrationActions()))
                            {
                                _uiThreadDispatcher.BeginInvoke((Action)(() =>
                                    {
                                        string fullname = String.Format(Properties.Resources.FullName, firstname, lastname);
                                        // With both names empty the message says "unknown person"
                                        // instead of showing an empty formatted name.
                                        if (String.IsNullOrEmpty(firstname) && String.IsNullOrEmpty(lastname))
                                            fullname = Properties.Resources.UnknownPerson;

                                        MessageBox.Show(Application.Current.MainWindow,
                                                        string.Format(Properties.Resources.ErrorImportingLine,
                                                        fullname,
                                                        row,
                                                        person.Error),
                                                        Properties.Resources.ImportFailed,
                                                        MessageBoxButton.OK, MessageBoxImage.Error);
                                    }));
                                if (_vm != null)
                                    _vm.ProgressText = String.Empty;

                                return;
                            }

                            newPeople.Add(person);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Catches unexpected failures while building people and reports the row
                    // reached through the captured row variable.
                    _uiThreadDispatcher.BeginInvoke((Action)(() =>
                           MessageBox.Show(Application.Current.MainWindow,
                                           String.Format(Properties.Resources.UnexpectedImportErrorLine, row) + ": " + e.Message,
                                           Properties.Resources.ImportFailed,
                                           MessageBoxButton.OK, MessageBoxImage.Error)));

                    if (_vm != null)
                        _vm.ProgressText = String.Empty;

                    return;
                }


                // Send the attendee list to the ViewModel.

                if (_vm != null)
                    _vm.ProgressSubText = Properties.Resources.UpdatingServices;

                // The whole attendee list is replaced with the imported people in one call. The
                // returned errors and transaction id come from the service.
                UpdatePersonReturn ret = dataService.ReplacePeople(newPeople);

                if (_vm != null)
                {
                    // The transaction id is stored on the view model. The row count is shown as
                    // the progress subtext.
                    _vm.UpdatePersonTransactionNumber = ret.TransactionId;
                    _vm.ProgressSubText = String.Format(Properties.Resources.UpdatingDatabase, newPeople.Count);
                }

                // Service-side errors are shown together with their count. The message text comes
                // from ErrorMessageGenerator, using the result and the number of people sent.
                if (ret.Errors.Count > 0)
                {
                    _uiThreadDispatcher.BeginInvoke((Action)(() =>
                           MessageBox.Show(Application.Current.MainWindow,
                                           String.Format(ErrorMessageGenerator.GetErrorString(ret, newPeople.Count), ret.Errors.Count),
                                           Properties.Resources.ImportFailed,
                                           MessageBoxButton.OK, MessageBoxImage.Error)));

                    if (_vm != null)
                        _vm.ProgressText = String.Empty;
                }
            }
            catch (Exception e)
            {
                // The outer handler covers failures outside the two inner try blocks, such as
                // getting the first sheet or the bulk copy of values.
                _uiThreadDispatcher.BeginInvoke((Action)(() =>
                       MessageBox.Show(Application.Current.MainWindow,
                                       Properties.Resources.UnexpectedImportError + ": " + e.Message,
                                       Properties.Resources.ImportFailed,
                                       MessageBoxButton.OK, MessageBoxImage.Error)));

                if (_vm != null)
                    _vm.ProgressText = String.Empty;
            }
        }

        // Get the cell value at the given row / column as a string.
        // Value can be missing so result may be null.

        String GetCellValue(object[,] values, int row, int col)
        {
            // Indexes are 1-based like the Value2 array. The cell value is dynamic because it may
            // be a number or a string, so numeric cells are turned into their string form here.
            dynamic value = values[row, col];

            // Empty cells give null, and callers treat null the same as an empty string.
            if (value == null)
                return null;

            return value.ToString();
        }
    }
}
