/*
 * Lets the user choose whether the customer organisation read from a file becomes a new record or
 * is matched to one already on the server, and which inspection receives the upload. DataLoad must
 * run first. It stores the connection and the file customer, asks the server for customers with
 * the same name or OGRN, fills the customer list and preselects where it can. Selecting a customer
 * loads that customer's inspections and lists the fields that differ between the file and the
 * server. After every user change, OnChangeSomething recomputes which controls are enabled. TryOk
 * validates the choices, and DataSave then copies them into the upload options.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using GALRIRIX.Common;
using CPW;
using CPW.Extra;
using CPW.API;

namespace meo.Forms
{
    /// <summary>
    /// Выбор организации-заказчика и осмотра, в которые будут загружены данные из файла.
    /// </summary>
    public partial class UCSelectCustomer : UserControl
    {
        /// <summary>
        /// Shared by all instances; only DataLoad's SOAP error path writes to it.
        /// </summary>
        protected static log4net.ILog log = log4net.LogManager.GetLogger(typeof(UCSelectCustomer));

        public UCSelectCustomer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Соединение с сервером
        /// </summary>
        public CPW.API.Connection connection;

        /// <summary>
        /// ListBox shows ToString, so the display text is built once in the constructor and the
        /// Customer object rides along for SelectedCustomer.
        /// </summary>
        private class CustomerListBoxItem
        {
            public Customer customer;
            private string txt;
            public override string ToString()
            {
                return txt;
            }

            public CustomerListBoxItem(Customer c)
            {
                customer = c;
                var sb = new System.Text.StringBuilder();
                if (!String.IsNullOrEmpty(c.OGRN))
                {
                    sb.Append(c.OGRN);
                    sb.Append(",");
                }
                // Pads to 15 characters so names line up in the Courier New list under the header
                // label. A 13-digit OGRN plus comma is 14 characters, so one space is added. A
                // 15-digit OGRN plus comma is 16 characters, so no padding is added and the name
                // starts one column later. An empty OGRN gives 15 spaces.
                while (sb.Length<15) { sb.Append(" "); }
                sb.Append(c.Name);
                txt = sb.ToString();
            }
        };
        /// <summary>
        /// The two-argument constructor takes ready text and is used for the "create new" entry.
        /// The one-argument constructor formats the creation date and name of an inspection loaded
        /// from the server.
        /// </summary>
        private class InspectionListBoxItem
        {
            public Inspection inspection;
            private string txt;
            public override string ToString()
            {
                return txt;
            }

            public InspectionListBoxItem(Inspection i, string atxt)
            {
                inspection = i;
                txt = atxt;
            }
            public InspectionListBoxItem(Inspection i)
            {
                inspection = i;
                var sb = new System.Text.StringBuilder();
                sb.Append("созданный ");
                sb.Append(i.CreatedAt.ToShortDateString());
                sb.Append(", с названием \"");
                sb.Append(inspection.Name);
                sb.Append("\"");
                txt = sb.ToString();
            }
        };

        /// <summary>
        /// Set by DataLoad. DataSave uses it as the inspection's customer when a new customer is
        /// created or when conflicting fields are to be replaced.
        /// </summary>
        private Customer customerFromFile = null;

        private bool CreateNewCustomer { get { return this.rbCreateNewCustomer.Checked; } }

        private bool CustomerSelected { get { return lbCustomers.SelectedItem != null; } }

        private bool ConflictedFieldsExists { get { return !String.IsNullOrEmpty(txtConflictFields.Text); } }

        /// <summary>
        /// Index 0 always holds the "create new" entry added by FillFirstInspection, so any other
        /// index counts as picking an existing inspection.
        /// </summary>
        private bool InspectionSelected { get { return lboxInspections.SelectedIndex != 0; } }

        /// <summary>
        /// Each group of controls needs the one before it. The customer list needs the
        /// existing-customer mode. The inspection controls also need a selected customer. The
        /// conflict controls also need non-empty conflict text. The record-check boxes also need an
        /// existing inspection.
        /// </summary>
        private void OnChangeSomething()
        {
            bool create_new_customer = CreateNewCustomer;
            bool customer_selected = CustomerSelected;
            bool mismatched_fields_exists = ConflictedFieldsExists;
            bool inspection_selected = InspectionSelected;

            lbCustomers.Enabled = !create_new_customer;

            txtConflictFields.Enabled = lConflictFields.Enabled = groupBoxConflictedFields.Enabled = !create_new_customer && customer_selected && mismatched_fields_exists;
            rbUpdateFields.Enabled = rbDoNotUpdateFields.Enabled = !create_new_customer && customer_selected && mismatched_fields_exists;
            lboxInspections.Enabled = lInspection.Enabled = lInspectionsCount.Enabled = lInspectionsCountPrefix.Enabled = lInspectionsCountPostfix.Enabled = !create_new_customer && customer_selected;
            cbCheckExistedRecords.Enabled = cbUpdateExistedRecords.Enabled = !create_new_customer && customer_selected && inspection_selected;

            // Red marks the same unanswered state that TryOk rejects: conflicts exist but neither
            // radio button is chosen.
            groupBoxConflictedFields.ForeColor =
                !create_new_customer && customer_selected && mismatched_fields_exists && (!rbUpdateFields.Checked && !rbDoNotUpdateFields.Checked)
                    ? System.Drawing.Color.Red : System.Drawing.SystemColors.ControlText;
        }

        /// <summary>
        /// Only this radio button of the pair is wired. Checking rbCreateNewCustomer unchecks this
        /// one, which also raises this handler.
        /// </summary>
        private void rbUseExistedCustomer_CheckedChanged(object sender, EventArgs e)
        {
            OnChangeSomething();
            
        }

        /// <summary>
        /// numeral(count) is called with a count to pick one of these word forms for the labels and
        /// progress messages.
        /// </summary>
        static Russian_numeral variant_numeral = new Russian_numeral("вариант", "варианта", "вариантов");
        static Russian_numeral inspection_numeral = new Russian_numeral("осмотр", "осмотра", "осмотров");
        
        /// <summary>
        /// Assumes the label's first space-separated word is the noun. That word is replaced with
        /// the form for count, and the rest of the text is kept as it was.
        /// </summary>
        private void UpdatePostfixLabel(Label l, int count, Russian_numeral nfirst)
        {
            string[] parts = l.Text.Split(' ');
            parts[0] = nfirst.numeral(count);
            l.Text = String.Join(" ", parts);
        }
        /// <summary>
        /// Fills the header: the number of matches found and the file customer's quoted name and
        /// OGRN. An empty OGRN gets its own wording.
        /// </summary>
        private void UpdateBuildMainText(Customer customer, int count)
        {
            UpdatePostfixLabel(this.lMainTextPostfix, count, variant_numeral);

            this.lCustomerNumber.Text = count.ToString();
            this.lMainName.Text = customer==null ? "null" : String.Format("\"{0}\"", customer.Name);
            this.lMainOGRN.Text = customer==null ? "" : (String.IsNullOrEmpty(customer.OGRN) ? "с неуказанным ОГРН" : "с ОГРН " + customer.OGRN);
        }
        
        /// <summary>
        /// Организация-заказчик, выбранная пользователем из списка существующих.
        /// </summary>
        public Customer SelectedCustomer {
            // Null when nothing is selected, for example when the search found no matches.
            get 
            {
                var item = lbCustomers.SelectedItem as CustomerListBoxItem;
                if (item != null) { return item.customer; }
                return null;
            }
        }

        /// <summary>
        /// Осмотр, указанный пользователем.
        /// Если у осмотра не задан идентификатор, то надо создавать новый.
        /// </summary>
        public Inspection SelectedInspection
        {
            // When the "create new" entry is selected, this returns a fresh Inspection with no id;
            // otherwise it returns one loaded from the server.
            get
            {
                var item = lboxInspections.SelectedItem as InspectionListBoxItem;
                if (item != null) { return item.inspection; }
                return null;
            }
        }

        /// <summary>
        /// Заполняем данные для загрузки данных в базу
        /// </summary>
        /// <param name="options"></param>
        public void DataSave(UploadOptionsWithInspection options)
        {
            // Expects TryOk to have returned true. In create mode, all three flags are forced off
            // because there is nothing on the server to update or match against.
            options.UpdateCustomer = !this.CreateNewCustomer;
            if (CreateNewCustomer) // Если создаём новую 
            {
                options.inspection = new Inspection();
                options.inspection.InitFieldsForImport();
                options.inspection.Customer = this.customerFromFile;
                options.UpdateCustomer = false;
                options.UpdateExistedRecords = false;
                options.CheckExistedRecords = false;
            }
            else // Если заполяем данные в существующюую. - указываем осмотр.
            {
                options.inspection = this.SelectedInspection;
                // The server customer is overwritten only if conflicts exist and the user chose to
                // replace them with the file values.
                options.UpdateCustomer = this.CustomerSelected && this.ConflictedFieldsExists && rbUpdateFields.Checked;
                if (!options.UpdateCustomer)
                {
                    options.inspection.Customer = this.SelectedCustomer;
                }
                else
                {
                    // The file customer takes the selected customer's id so the update targets the
                    // existing record. This changes the customerFromFile object itself.
                    options.inspection.Customer = customerFromFile;
                    options.inspection.Customer.id_Customer = SelectedCustomer.id_Customer;
                }

                // An empty id means the "create new" entry was chosen.
                var create_new_inspection = String.IsNullOrEmpty(options.inspection.id_Inspection);

                // Matching cards by full name makes sense only inside an existing inspection, and
                // updating found cards requires matching to be on.
                options.CheckExistedRecords = !create_new_inspection && cbCheckExistedRecords.Checked;
                options.UpdateExistedRecords = options.CheckExistedRecords && cbUpdateExistedRecords.Checked;
            }
        }

        /// <summary>
        /// The placeholders are the file customer's name and OGRN; the spaces indent the lines in
        /// the progress message.
        /// </summary>
        private const string txtCustomer_FindDuplicates_Template = "Ищем в Крипто-ВЕБ организации-заказчики\r\n                         с названием \"{0}\"\r\n                              или ОГРН \"{1}\"";

        /// <summary>
        /// Опрашиваем сервер КриптоВЕБ об уже существующих орагнизациях заказчиках и осмотрах. Проставляем варианты пользователю для выбора.
        /// </summary>
        /// <param name="customer"></param>
        /// <param name="con"></param>
        public bool DataLoad(Customer customer, CPW.API.Connection con)
        {
            // The order matters: connection and customerFromFile must be set before the list
            // handlers run, because setting selections below raises them.
            try{
                connection = con;
                customerFromFile = customer;
                UpdateAuthenitcatedLabel(connection);
            
            // Поиск дубликатов для организации.
            Progress.ShowMessage(String.Format(txtCustomer_FindDuplicates_Template, customer.Name, customer.OGRN));
            // The returned list may be empty; its count drives both the header and the choice of
            // branch below.
            var dup = Customer.FindDuplicates(connection, customer);
            Progress.ShowMessage(String.Format("Нашли {0} {1}", dup.Count, variant_numeral.numeral(dup.Count)));
            
            UpdateBuildMainText(customer, dup.Count); // Обновляем заголовок по данным организации из файла.
            FillCustomerListBox(dup); // заполняем список найденными организациями.
            if (dup.Count == 0) { 
                // With no matches, the inspection list would otherwise stay empty; the "create
                // new" entry gives it one item.
                FillFirstInspection(this.lboxInspections.Items); // Сразу же даём возможность создть новый осмотр.
                OnChangeSomething();
            }
            else { 
                // Setting Checked raises rbUseExistedCustomer_CheckedChanged. With exactly one
                // match, setting the index raises lbCustomers_SelectedIndexChanged, which loads
                // inspections and compares fields.
                rbUseExistedCustomer.Checked = true; // Заранее показываем, что боевой выбор - это поиск уже существующих осмотров
                if (dup.Count==1) { lbCustomers.SelectedIndex = 0; } // Одной организации нечего выбирать!
            }
            return true;
            } catch (System.Web.Services.Protocols.SoapException ex) {
                log.Error("can not DataLoad",ex);
                // Only SOAP faults whose message names InsufficientRightsException are handled
                // here, with a message box and a false result. Any other SOAP fault is rethrown to
                // the caller.
                if (!ex.Message.Contains(typeof(InsufficientRightsException).FullName)) { throw ex; }
                MessageBox.Show(this, "Ошибка при работе с данными на сервера!\r\nВозможно, не подключен сервис организации Медосмотров.",
                    "Ошибка при работе с данными на сервера",
                    System.Windows.Forms.MessageBoxButtons.OK);
                return false;
            }
        }

        /// <summary>
        /// With a connection, WhereAmI is called before BuildConnectionText formats the server
        /// address into the label.
        /// </summary>
        private void UpdateAuthenitcatedLabel(CPW.API.Connection connection)
        {
            if (connection == null) 
            {
                lConnectionInfo.Text = "Не удалось авторизоваться на сервере и получить информацию об уже существующих объектах";
            }
            else 
            {
                connection.WhereAmI();
                var sb = new System.Text.StringBuilder();
                sb.Append("Данные о существующих объектах получены с сервера по адресу ");
                UploadOptionsWithInspection.BuildConnectionText(connection, sb);
                
                lConnectionInfo.Text = sb.ToString();
            }
        }

        /// <summary>
        /// Заполняем окно со списком организаций.
        /// </summary>
        /// <param name="customers">организации-кандидаты, найденные на основании фильтра по ОГРН или названию.</param>
        private void FillCustomerListBox(List<Customer> customers)
        {
            // Items are appended without clearing, so each DataLoad assumes an empty list.
            var items = lbCustomers.Items;
            foreach(Customer c in customers){ // заполняем lbCustomers ранее найденными данными.
                items.Add(new CustomerListBoxItem(c));
            }
        }

        private void lbCustomers_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The wait cursor is reset in finally, even if the server call in FillInspections
            // throws.
            this.UseWaitCursor = true;
            try
            {
                var customer = this.SelectedCustomer;
                if (customer == null) {
                    this.txtConflictFields.Text = null; 
                }
                else
                {
                    FillInspections(connection, customer); // Заполняем списком существующих осмотров для данной организации.

                    // Есть ли конфликты в полях организации в файле и выбранной организации.
                    // The choice made for the previously selected customer does not carry over.
                    rbUpdateFields.Checked = rbDoNotUpdateFields.Checked = false;
                    // CompareCustomers returns the conflict text and reports through the ref flag.
                    // When the flag is set, "replace with file values" is preselected, which also
                    // satisfies TryOk.
                    bool selecteCustomerIsUptodate = false;
                    txtConflictFields.Text = 
                        Customer.CompareCustomers(this.customerFromFile, customer, ref selecteCustomerIsUptodate);
                    if (selecteCustomerIsUptodate) {
                        rbUpdateFields.Checked = true;
                    }
                }
                this.OnChangeSomething();
            } finally
            {
                this.UseWaitCursor = false;
            }
        }

        /// <summary>
        /// The fresh inspection gets its import defaults first, so the entry can show the name that
        /// would be used for the new inspection.
        /// </summary>
        private void FillFirstInspection(System.Windows.Forms.ListBox.ObjectCollection lboxInspections_Items)
        {
            var i = new Inspection();
            i.InitFieldsForImport();
            var n = String.Format("Создать новый, c названием \"{0}\"", i.Name);
            lboxInspections_Items.Add(new InspectionListBoxItem(i, n));
        }

        /// <summary>
        /// Заполняем управляющий элемент lboxInspections с перечнем всех осмотров для выбранной организации.
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="sc"></param>
        public void FillInspections(CPW.API.Connection connection, Customer sc)
        {
            // Clearing first keeps inspections of a previously selected customer out of the list.
            // Index 0 is then the "create new" entry again.
            var lbox = this.lboxInspections.Items;
            lbox.Clear(); // Выкидываем все предыдущие варианты, для которых уже найдены осмотры.
            FillFirstInspection(lbox); // Сразу же даём возможность создть новый осмотр.

            // Raises lboxInspections_SelectedIndexChanged, which disables the record-check boxes
            // because no existing inspection is chosen.
            lboxInspections.SelectedIndex = 0; // Сразу же указываем на договоренность создать новый.

            // Загружаем осмотры
            Progress.ShowMessage("Запрашиваем осмотры для организации с id_MedicalCustomer=" + sc.id_Customer);
            var inspections_rows = Inspection.FindRowsForCustomer(connection, sc.id_Customer);
            Progress.ShowMessage(String.Format("Получили {0} {1}", inspections_rows.Count, variant_numeral.numeral(inspections_rows.Count)));

            // Кастимся и сортируем осмотры в нужны порядок
            var sorted_found_inspections = new List<InspectionListBoxItem>();
            foreach (IRow r in inspections_rows) {
                sorted_found_inspections.Add(new InspectionListBoxItem(Inspection.CreateFromRow(r)));
            }
            // Sorted by creation date, oldest first, so entries below "create new" run from oldest
            // to newest.
            sorted_found_inspections.Sort(delegate(InspectionListBoxItem i1, InspectionListBoxItem i2) {
                return i1.inspection.CreatedAt.CompareTo(i2.inspection.CreatedAt);
            });
            foreach (var i in sorted_found_inspections) {
                lbox.Add(i);
            }
            
            // Показываем количество найденных осмотров.
            int count = inspections_rows.Count;
            // The count covers only server inspections, not the "create new" entry.
            lInspectionsCount.Text = count.ToString();
            UpdatePostfixLabel(this.lInspectionsCountPostfix, count, inspection_numeral);
        }

        /// <summary>
        /// Returns true in create mode. Returns false with a message when no customer is picked, or
        /// when conflicts exist and neither update option is chosen.
        /// </summary>
        public bool TryOk()
        {
            this.OnChangeSomething();
            if (!this.rbUseExistedCustomer.Checked) { return true; } // создаём новую организацию, никаких шашней с незаполнением полей.
            if (this.lbCustomers.SelectedItem == null) {
                MessageBox.Show("Укажите\n организацию-заказчика, для которой будет выполнена загрузка данных!");
                return false;
            }
            // Empty conflict text means there is nothing to decide, so the unanswered radio pair
            // is accepted.
            if (this.rbUpdateFields.Checked || this.rbDoNotUpdateFields.Checked || String.IsNullOrEmpty(this.txtConflictFields.Text)) { return true; }
            MessageBox.Show("Укажите,\n хотите ли вы обновить поля организации-заказчика полями из файла?");
            return false;
        }

        private void lboxInspections_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.OnChangeSomething();
        }

        private void cbCheckExistedRecords_CheckedChanged(object sender, EventArgs e)
        {
            // Keeps the rule DataSave also applies: no updating of cards without checking them.
            // Re-checking does not restore the update box.
            if (!cbCheckExistedRecords.Checked) 
            {
                cbUpdateExistedRecords.Checked = false;
            }
        }

        private void rbUpdateFields_CheckedChanged(object sender, EventArgs e)
        {
            OnChangeSomething();
        }

        private void rbDoNotUpdateFields_CheckedChanged(object sender, EventArgs e)
        {
            OnChangeSomething();
        }
    }
}
