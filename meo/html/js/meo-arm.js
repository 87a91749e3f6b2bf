// АРМ Медосмотр: содержимое файла на странице и функции, которые вызывает программа
// (UCBrowser, Content, FileHelper, PrintHelper, BrowserHelper через InvokeScript).
// ES5 и простой DOM (getElementById, createElement, appendChild, textContent, onclick).
//
// Содержимое - JSON формата "meo":
//   {"tables": {"MedicalCustomer": {"fields": [...], "auto_increment": N}, "Staff": {...}, "Migrations": {...}},
//    "data": {"MedicalCustomer": {"1": {...}}, "Staff": {"1": {...}, ...}, "Migrations": {"1": {"Name", "ApplyTime"}}}}
// Организация - поля, которые читают Customer/Inspection.CreateFromStaffJson (title, ogrn, okved,
// budget "0"/"1", address..., employer_..., agent_..., head_..., contact_..., phone, email, nums_... числа).
// Карта сотрудника - поля Record.ToStaffJson/CreateFromStaffJson; даты в виде дд.ММ.гггг,
// пол "m"/"f", стаж (experience) - число месяцев; "issues" и "works" (списки {"id", "number"}),
// а у карт по приказу 29н - "issues29" (вредные факторы и работы одним списком).
//
// Книга Excel (читает ExcelHelper, сюда её передаёт FileHelper.ImportFromExcel).
// Организация - текстовые ячейки листа карт: C2 наименование, C3 ОГРН, C4 ОКВЭД (таблица карт
// поэтому ниже 4-й строки). Карты - по строке на карту под ячейкой именованного диапазона;
// столбцы, начиная со столбца этой ячейки:
//   приказ 302н (диапазон "НОМЕР_СНИЛС"):
//     СНИЛС | Фамилия | Имя | Отчество | Пол (м/ж) | Дата рождения | Должность | Подразделение |
//     Специальность | Стаж, месяцев | Вредные факторы (номера пунктов через запятую) |
//     Виды работ (номера пунктов через запятую) | Серия паспорта | Номер паспорта |
//     Дата выдачи паспорта | Кем выдан паспорт | Полис ОМС | Страховая компания | Телефон |
//     Адрес | Адрес фактический | ЛПУ по месту жительства | Инвалидность | Примечание
//   приказ 29н (диапазон "Фамилия", в книге есть имя "ФАКТОРЫ_И_РАБОТЫ"; первая строка ["order29"]):
//     Фамилия | Имя | Отчество | СНИЛС | Пол (м/ж) | Дата рождения | Должность | Подразделение |
//     Специальность | Стаж, месяцев | Вредные факторы и работы (номера пунктов через запятую) |
//     далее как у 302н, начиная с "Серия паспорта".
//   Сводка (необязательна; на отдельном листе) - четыре строки под ячейкой "СВОДКА_ВСЕГО":
//     всего работников, с вредными факторами, на периодический осмотр, с профпатологией
//     (nums_all_*, nums_hazard_*, nums_periodic_*, nums_patholog_*); в каждой, начиная со столбца
//     этой ячейки: всего | женщин | несовершеннолетних | инвалидов (*_total, *_woman, *_child, *_invalid).

var cpw_meo_arm_CustomerFields = ["ID", "title", "ogrn", "okved", "address", "address_city", "address_province",
    "budget", "employer_name", "employer_position", "agent_name", "agent_position", "head_name", "head_position",
    "contact_name", "contact_position", "phone", "email",
    "nums_all_total", "nums_all_woman", "nums_all_child", "nums_all_invalid",
    "nums_hazard_total", "nums_hazard_woman", "nums_hazard_child", "nums_hazard_invalid",
    "nums_periodic_total", "nums_periodic_woman", "nums_periodic_child", "nums_periodic_invalid",
    "nums_patholog_total", "nums_patholog_woman", "nums_patholog_child", "nums_patholog_invalid"];

var cpw_meo_arm_StaffFields = ["ID", "snils", "last_name", "first_name", "middle_name", "sex", "birthday",
    "passport_series", "passport_number", "passport_date", "passport_office", "experience", "speciality",
    "appointment", "department", "insurance_number", "insurance_company", "phone", "address", "address_fact",
    "domiciliary_hospital", "disability", "comment", "issues", "works", "issues29"];

var cpw_meo_arm_InitialMigration = "00000001_Initial";

// Столбцы таблицы Excel (после общих столбцов идут cpw_meo_arm_ExcelTail)
var cpw_meo_arm_ExcelTail = ["passport_series", "passport_number", "passport_date", "passport_office",
    "insurance_number", "insurance_company", "phone", "address", "address_fact", "domiciliary_hospital",
    "disability", "comment"];
var cpw_meo_arm_ExcelColumns302 = ["snils", "last_name", "first_name", "middle_name", "sex", "birthday",
    "appointment", "department", "speciality", "experience", "issues", "works"].concat(cpw_meo_arm_ExcelTail);
var cpw_meo_arm_ExcelColumns29 = ["last_name", "first_name", "middle_name", "snils", "sex", "birthday",
    "appointment", "department", "speciality", "experience", "issues29"].concat(cpw_meo_arm_ExcelTail);
var cpw_meo_arm_ExcelOrganization = [["Name", "title"], ["OGRN", "ogrn"], ["OKVED", "okved"]];
var cpw_meo_arm_ExcelSummaryRows = ["all", "hazard", "periodic", "patholog"];
var cpw_meo_arm_ExcelSummaryColumns = ["total", "woman", "child", "invalid"];

var cpw_meo_arm_Content = null;
var cpw_meo_arm_Revision = 0;
var cpw_meo_arm_Report = null;

// ---------------------------------------------------------------- содержимое

function cpw_meo_arm_NewCustomer() {
    var c = {};
    for (var i = 0; i < cpw_meo_arm_CustomerFields.length; i++) {
        var f = cpw_meo_arm_CustomerFields[i];
        c[f] = f.indexOf("nums_") == 0 ? 0 : "";
    }
    c.ID = "1";
    c.budget = "0";
    return c;
}

function cpw_meo_arm_EmptyContent() {
    return {
        "tables": {
            "MedicalCustomer": { "fields": cpw_meo_arm_CustomerFields.slice(0), "auto_increment": 2 },
            "Staff": { "fields": cpw_meo_arm_StaffFields.slice(0), "auto_increment": 1 },
            "Migrations": { "fields": ["Name", "ApplyTime"], "auto_increment": 1 }
        },
        "data": { "MedicalCustomer": { "1": cpw_meo_arm_NewCustomer() }, "Staff": {}, "Migrations": {} }
    };
}

function cpw_meo_arm_Child(o, name) {
    if (o[name] === undefined || o[name] === null || typeof o[name] != "object")
        o[name] = {};
    return o[name];
}

// Дополняет содержимое из файла (в том числе собранное программой из .mec, где нет "tables")
// до полного: таблицы с полями и счётчиками, организация с полями по умолчанию, списки
// факторов и работ у карт, отметка о начальной миграции.
function cpw_meo_arm_Complete(content) {
    var empty = cpw_meo_arm_EmptyContent();
    var tables = cpw_meo_arm_Child(content, "tables");
    var data = cpw_meo_arm_Child(content, "data");
    var name, key, i;
    for (name in empty.tables) {
        var table = tables[name];
        if (!table || typeof table != "object") {
            tables[name] = empty.tables[name];
            table = tables[name];
        }
        if (!(table.fields instanceof Array))
            table.fields = [];
        var fields = empty.tables[name].fields;
        for (i = 0; i < fields.length; i++)
            if (table.fields.indexOf(fields[i]) < 0)
                table.fields.push(fields[i]);
        var rows = cpw_meo_arm_Child(data, name);
        var next = parseInt(table.auto_increment, 10);
        if (isNaN(next))
            next = 1;
        for (key in rows) {
            var n = parseInt(key, 10);
            if (!isNaN(n) && n >= next)
                next = n + 1;
        }
        table.auto_increment = next;
    }

    var customers = data.MedicalCustomer;
    var has_customer = false;
    for (key in customers) {
        has_customer = true;
        var defaults = cpw_meo_arm_NewCustomer();
        for (name in defaults)
            if (customers[key][name] === undefined || customers[key][name] === null)
                customers[key][name] = name == "ID" ? key : defaults[name];
    }
    if (!has_customer) {
        customers["1"] = cpw_meo_arm_NewCustomer();
        tables.MedicalCustomer.auto_increment = 2;
    }

    for (key in data.Staff) {
        var card = data.Staff[key];
        card.ID = key;
        if (!(card.issues29 instanceof Array)) {
            if (!(card.issues instanceof Array)) card.issues = [];
            if (!(card.works instanceof Array)) card.works = [];
        }
    }

    var migrated = false;
    for (key in data.Migrations)
        if (data.Migrations[key] && data.Migrations[key].Name == cpw_meo_arm_InitialMigration)
            migrated = true;
    if (!migrated) {
        var id = String(tables.Migrations.auto_increment);
        data.Migrations[id] = { "Name": cpw_meo_arm_InitialMigration, "ApplyTime": new Date().toISOString() };
        tables.Migrations.auto_increment = parseInt(id, 10) + 1;
    }
    return content;
}

function cpw_meo_arm_Customer() {
    var customers = cpw_meo_arm_Content.data.MedicalCustomer;
    for (var key in customers)
        return customers[key];
    return null;
}

// Карты по порядку ключей
function cpw_meo_arm_Cards() {
    var staff = cpw_meo_arm_Content.data.Staff;
    var keys = [];
    for (var key in staff)
        keys.push(key);
    keys.sort(function (a, b) { return parseInt(a, 10) - parseInt(b, 10); });
    var res = [];
    for (var i = 0; i < keys.length; i++)
        res.push(staff[keys[i]]);
    return res;
}

function cpw_meo_arm_Changed() {
    cpw_meo_arm_Revision++;
    cpw_meo_arm_Show();
}

// ---------------------------------------------------------------- проверки

function cpw_meo_arm_Text(v) {
    return (v === undefined || v === null) ? "" : String(v).replace(/^\s+|\s+$/g, "");
}

// "дд.ММ.гггг" с существующей датой
function cpw_meo_arm_IsDate(s) {
    var m = /^(\d\d)\.(\d\d)\.(\d\d\d\d)$/.exec(cpw_meo_arm_Text(s));
    if (!m)
        return false;
    var d = new Date(parseInt(m[3], 10), parseInt(m[2], 10) - 1, parseInt(m[1], 10));
    return d.getFullYear() == parseInt(m[3], 10) && d.getMonth() == parseInt(m[2], 10) - 1 && d.getDate() == parseInt(m[1], 10);
}

function cpw_meo_arm_Numbers(list) {
    var res = [];
    if (list instanceof Array)
        for (var i = 0; i < list.length; i++)
            if (list[i] && cpw_meo_arm_Text(list[i].number) != "")
                res.push(cpw_meo_arm_Text(list[i].number));
    return res;
}

function cpw_meo_arm_OrganizationErrors(c) {
    var errors = [];
    if (!c || cpw_meo_arm_Text(c.title) == "")
        errors.push("нет наименования");
    if (!c || !/^(\d{13}|\d{15})$/.test(cpw_meo_arm_Text(c.ogrn)))
        errors.push("ОГРН - не 13 (15) цифр");
    return errors;
}

function cpw_meo_arm_CardErrors(card) {
    var errors = [];
    if (cpw_meo_arm_Text(card.last_name) == "") errors.push("нет фамилии");
    if (cpw_meo_arm_Text(card.first_name) == "") errors.push("нет имени");
    if (card.sex != "m" && card.sex != "f") errors.push("не указан пол");
    if (!cpw_meo_arm_IsDate(card.birthday)) errors.push("дата рождения не дд.мм.гггг");
    if (cpw_meo_arm_Text(card.appointment) == "") errors.push("нет должности");
    if (!/^\d+$/.test(cpw_meo_arm_Text(card.experience))) errors.push("стаж не число месяцев");
    if (cpw_meo_arm_Numbers(card.issues29).length + cpw_meo_arm_Numbers(card.issues).length +
        cpw_meo_arm_Numbers(card.works).length == 0)
        errors.push("нет вредных факторов и работ");
    return errors;
}

// ---------------------------------------------------------------- показ

function cpw_meo_arm_Clear(el) {
    while (el.firstChild)
        el.removeChild(el.firstChild);
}

function cpw_meo_arm_Element(tag, text) {
    var el = document.createElement(tag);
    if (text !== undefined)
        el.textContent = text;
    return el;
}

function cpw_meo_arm_Row(table, tag, cells) {
    var tr = document.createElement("tr");
    for (var i = 0; i < cells.length; i++)
        tr.appendChild(cpw_meo_arm_Element(tag, cells[i]));
    table.appendChild(tr);
}

function cpw_meo_arm_FIO(card) {
    return [cpw_meo_arm_Text(card.last_name), cpw_meo_arm_Text(card.first_name), cpw_meo_arm_Text(card.middle_name)].join(" ").replace(/\s+$/, "");
}

function cpw_meo_arm_Show() {
    var org = document.getElementById("cpw-meo-arm-organization");
    var staff = document.getElementById("cpw-meo-arm-staff");
    if (!org || !staff)
        return;
    var c = cpw_meo_arm_Customer();
    var table = document.createElement("table");
    var labels = [["Наименование", "title"], ["ОГРН", "ogrn"], ["ОКВЭД", "okved"], ["Регион", "address_province"],
        ["Город", "address_city"], ["Адрес", "address"], ["Работодатель", "employer_name"],
        ["Должность работодателя", "employer_position"], ["Представитель коллектива", "agent_name"],
        ["Должность представителя", "agent_position"], ["Руководитель", "head_name"],
        ["Должность руководителя", "head_position"], ["Контактное лицо", "contact_name"],
        ["Телефон", "phone"], ["E-mail", "email"]];
    for (var i = 0; i < labels.length; i++)
        cpw_meo_arm_Row(table, "td", [labels[i][0], cpw_meo_arm_Text(c[labels[i][1]])]);
    cpw_meo_arm_Row(table, "td", ["Бюджетная организация", String(c.budget) == "0" ? "нет" : "да"]);
    var errors = cpw_meo_arm_OrganizationErrors(c);
    cpw_meo_arm_Row(table, "td", ["Проверка", errors.length ? errors.join("; ") : "заполнено"]);
    cpw_meo_arm_Clear(org);
    org.appendChild(table);

    var cards = cpw_meo_arm_Cards();
    table = document.createElement("table");
    cpw_meo_arm_Row(table, "th", ["№", "ФИО", "Пол", "Дата рождения", "Подразделение", "Должность", "Факторы и работы", "Проверка"]);
    var invalid = 0;
    for (i = 0; i < cards.length; i++) {
        var card = cards[i];
        var card_errors = cpw_meo_arm_CardErrors(card);
        if (card_errors.length)
            invalid++;
        cpw_meo_arm_Row(table, "td", [String(i + 1), cpw_meo_arm_FIO(card), card.sex == "f" ? "ж" : (card.sex == "m" ? "м" : ""),
            cpw_meo_arm_Text(card.birthday), cpw_meo_arm_Text(card.department), cpw_meo_arm_Text(card.appointment),
            cpw_meo_arm_Numbers(card.issues29).concat(cpw_meo_arm_Numbers(card.issues), cpw_meo_arm_Numbers(card.works)).join(", "),
            card_errors.length ? card_errors.join("; ") : "ок"]);
    }
    cpw_meo_arm_Clear(staff);
    staff.appendChild(cpw_meo_arm_Element("p", "Карт: " + cards.length + ", с ошибками: " + invalid));
    staff.appendChild(table);
}

// ---------------------------------------------------------------- функции для программы

function cpw_meo_arm_GetContentToFile(format) {
    // Для "meo", "mee" и "mec" программа получает одно и то же содержимое и сама
    // приводит его к нужному виду (MeoDataHelper).
    return JSON.stringify(cpw_meo_arm_Content);
}

function cpw_meo_arm_SetContentFromFile(content, format) {
    cpw_meo_arm_Content = cpw_meo_arm_Complete(JSON.parse(content));
    cpw_meo_arm_Changed();
}

function cpw_meo_arm_ClearContent() {
    cpw_meo_arm_Content = cpw_meo_arm_EmptyContent();
    cpw_meo_arm_Complete(cpw_meo_arm_Content);
    cpw_meo_arm_Changed();
}

function cpw_meo_arm_GetContentRevision() {
    return cpw_meo_arm_Revision;
}

function cpw_meo_arm_IsOrganizationValid() {
    return cpw_meo_arm_OrganizationErrors(cpw_meo_arm_Customer()).length == 0;
}

function cpw_meo_arm_GetInvalidCardsCount() {
    var cards = cpw_meo_arm_Cards();
    var n = 0;
    for (var i = 0; i < cards.length; i++)
        if (cpw_meo_arm_CardErrors(cards[i]).length)
            n++;
    return n;
}

function cpw_meo_arm_GetCardsCount() {
    return cpw_meo_arm_Cards().length;
}

// Имя файла без расширения: наименование организации без знаков, недопустимых в именах файлов
function cpw_meo_arm_GetDefaultFileName() {
    var name = cpw_meo_arm_Text(cpw_meo_arm_Customer().title).replace(/[\\\/:*?"<>|«»]/g, "").replace(/\s+/g, " ");
    return name == "" ? "Медосмотр" : name;
}

// ---------------------------------------------------------------- Excel

function cpw_meo_arm_NumberList(text) {
    // Номера пунктов как Base.FixIssueWorkNumber: без пробелов, с точкой в конце
    var res = [];
    var parts = cpw_meo_arm_Text(text).split(",");
    for (var i = 0; i < parts.length; i++) {
        var n = parts[i].replace(/\s+/g, "");
        if (n == "")
            continue;
        if (n.charAt(n.length - 1) != ".")
            n += ".";
        res.push({ "id": null, "number": n });
    }
    return res;
}

function cpw_meo_arm_Sex(text) {
    var s = cpw_meo_arm_Text(text).toLowerCase().charAt(0);
    if (s == "м" || s == "m") return "m";
    if (s == "ж" || s == "f" || s == "w") return "f";
    return cpw_meo_arm_Text(text);
}

// "5.3.1980" -> "05.03.1980"
function cpw_meo_arm_Date(text) {
    var t = cpw_meo_arm_Text(text);
    var m = /^(\d{1,2})\.(\d{1,2})\.(\d{4})$/.exec(t);
    if (!m)
        return t;
    return (m[1].length == 1 ? "0" : "") + m[1] + "." + (m[2].length == 1 ? "0" : "") + m[2] + "." + m[3];
}

// Строки таблицы Excel (JSON - массив массивов строк, первая строка ["order29"] у приказа 29н)
// добавляются картами к списку; непустые значения организации (JSON {Name, OGRN, OKVED} или null)
// и сводка (JSON - строки сводки или null) заменяют поля организации. Возвращает число добавленных карт.
function cpw_meo_arm_ImportCardsFromExcel(rows_json, organization_json, summary_json) {
    var c = cpw_meo_arm_Customer();
    var organization = organization_json ? JSON.parse(organization_json) : null;
    for (var o = 0; organization && o < cpw_meo_arm_ExcelOrganization.length; o++) {
        var text = cpw_meo_arm_Text(organization[cpw_meo_arm_ExcelOrganization[o][0]]);
        if (text != "")
            c[cpw_meo_arm_ExcelOrganization[o][1]] = text;
    }
    var summary = summary_json ? JSON.parse(summary_json) : null;
    for (var s = 0; summary && s < cpw_meo_arm_ExcelSummaryRows.length; s++)
        for (var k = 0; k < cpw_meo_arm_ExcelSummaryColumns.length; k++)
            c["nums_" + cpw_meo_arm_ExcelSummaryRows[s] + "_" + cpw_meo_arm_ExcelSummaryColumns[k]] =
                parseInt(cpw_meo_arm_Text((summary[s] || [])[k]), 10) || 0;
    var rows = JSON.parse(rows_json) || [];
    var columns = cpw_meo_arm_ExcelColumns302;
    var start = 0;
    if (rows.length > 0 && rows[0] && rows[0].length == 1 && rows[0][0] == "order29") {
        columns = cpw_meo_arm_ExcelColumns29;
        start = 1;
    }
    var staff = cpw_meo_arm_Content.data.Staff;
    var table = cpw_meo_arm_Content.tables.Staff;
    var added = 0;
    for (var r = start; r < rows.length; r++) {
        var row = rows[r] || [];
        var card = {};
        var empty = true;
        for (var i = 0; i < columns.length; i++) {
            var value = cpw_meo_arm_Text(row[i]);
            if (value != "")
                empty = false;
            var f = columns[i];
            if (f == "issues" || f == "works" || f == "issues29")
                card[f] = cpw_meo_arm_NumberList(value);
            else if (f == "sex")
                card[f] = cpw_meo_arm_Sex(value);
            else if (f == "birthday" || f == "passport_date")
                card[f] = cpw_meo_arm_Date(value);
            else
                card[f] = value;
        }
        if (empty)
            continue;
        var id = String(table.auto_increment);
        table.auto_increment = parseInt(id, 10) + 1;
        card.ID = id;
        staff[id] = card;
        added++;
    }
    cpw_meo_arm_Changed();
    return added;
}

// ---------------------------------------------------------------- отчёты
// Отчёт - документ HTML (программа пишет его в файл .doc и открывает). Склонения записаны
// функциями программы: #РодительныйПадеж(текст)#, #ВинительныйПадеж(текст)# (PrintHelper.ApplyFunctions).

function cpw_meo_arm_Html(v) {
    return cpw_meo_arm_Text(v).replace(/&/g, "&amp;").replace(/</g, "&lt;").replace(/>/g, "&gt;").replace(/"/g, "&quot;");
}

function cpw_meo_arm_Case(fname, v) {
    var t = cpw_meo_arm_Html(v);
    return t == "" ? "" : "#" + fname + "(" + t + ")#";
}

function cpw_meo_arm_FormatExperience(months) {
    var n = parseInt(months, 10);
    if (isNaN(n) || n <= 0)
        return "";
    var y = Math.floor(n / 12), m = n % 12;
    return (y > 0 ? y + " г." : "") + (m > 0 ? m + " мес." : "");
}

function cpw_meo_arm_Compare(keys) {
    return function (a, b) {
        for (var i = 0; i < keys.length; i++) {
            var x = cpw_meo_arm_Text(a[keys[i]]), y = cpw_meo_arm_Text(b[keys[i]]);
            if (x < y) return -1;
            if (x > y) return 1;
        }
        return 0;
    };
}

function cpw_meo_arm_HtmlTable(head, rows) {
    var s = "<table border=\"1\" cellspacing=\"0\" cellpadding=\"3\"><tr>";
    for (var i = 0; i < head.length; i++)
        s += "<th>" + head[i] + "</th>";
    s += "</tr>";
    for (var r = 0; r < rows.length; r++) {
        s += "<tr>";
        for (i = 0; i < rows[r].length; i++)
            s += "<td>" + cpw_meo_arm_Html(rows[r][i]) + "</td>";
        s += "</tr>";
    }
    return s + "</table>";
}

function cpw_meo_arm_Signature(c) {
    return "<p>" + cpw_meo_arm_Html(c.employer_position) + " ____________________ " + cpw_meo_arm_Html(c.employer_name) + "</p>";
}

function cpw_meo_arm_CardRow(card, i) {
    return [String(i + 1), cpw_meo_arm_FIO(card), card.birthday, card.sex == "f" ? "ж" : "м", card.department,
        card.appointment, cpw_meo_arm_FormatExperience(card.experience),
        cpw_meo_arm_Numbers(card.issues29).concat(cpw_meo_arm_Numbers(card.issues)).join(", "),
        cpw_meo_arm_Numbers(card.works).join(", ")];
}

var cpw_meo_arm_CardHead = ["№", "Фамилия, имя, отчество", "Дата рождения", "Пол", "Подразделение", "Должность",
    "Стаж", "Вредные факторы", "Виды работ"];

var cpw_meo_arm_Reports = {
    "referral": {
        title: "Направления на периодический медицинский осмотр", fname: "Направления",
        body: function (c, cards) {
            cards.sort(cpw_meo_arm_Compare(["last_name", "first_name", "middle_name"]));
            var s = "";
            for (var i = 0; i < cards.length; i++) {
                var card = cards[i];
                if (i > 0)
                    s += "<br clear=\"all\" style=\"page-break-before:always\"/>";
                s += "<h3>НАПРАВЛЕНИЕ на периодический медицинский осмотр</h3>" +
                    "<p>Работодатель: " + cpw_meo_arm_Html(c.title) + " (ОГРН " + cpw_meo_arm_Html(c.ogrn) +
                    ", ОКВЭД " + cpw_meo_arm_Html(c.okved) + ")</p>" +
                    "<p>Основание: приказ " + cpw_meo_arm_Case("РодительныйПадеж", c.employer_position) + " " +
                    cpw_meo_arm_Case("РодительныйПадеж", c.employer_name) + " от «___» __________ 20__ г. № _____</p>" +
                    "<p>Фамилия, имя, отчество: <b>" + cpw_meo_arm_Html(cpw_meo_arm_FIO(card)) + "</b></p>" +
                    "<p>Дата рождения: " + cpw_meo_arm_Html(card.birthday) + ", пол: " + (card.sex == "f" ? "женский" : "мужской") + "</p>" +
                    "<p>Подразделение: " + cpw_meo_arm_Html(card.department) + "</p>" +
                    "<p>Должность (профессия): " + cpw_meo_arm_Html(card.appointment) + "</p>" +
                    "<p>Стаж работы: " + cpw_meo_arm_FormatExperience(card.experience) + "</p>" +
                    "<p>Вредные и (или) опасные производственные факторы: " +
                    cpw_meo_arm_Html(cpw_meo_arm_Numbers(card.issues29).concat(cpw_meo_arm_Numbers(card.issues)).join(", ")) + "</p>" +
                    "<p>Виды работ: " + cpw_meo_arm_Html(cpw_meo_arm_Numbers(card.works).join(", ")) + "</p>" +
                    cpw_meo_arm_Signature(c);
            }
            return s;
        }
    },
    "list": {
        title: "Поименный список работников, подлежащих периодическому медицинскому осмотру", fname: "Поименный_список",
        body: function (c, cards) {
            cards.sort(cpw_meo_arm_Compare(["last_name", "first_name", "middle_name"]));
            var rows = [];
            for (var i = 0; i < cards.length; i++)
                rows.push(cpw_meo_arm_CardRow(cards[i], i));
            return "<p>" + cpw_meo_arm_Html(c.title) + "</p>" + cpw_meo_arm_HtmlTable(cpw_meo_arm_CardHead, rows) + cpw_meo_arm_Signature(c);
        }
    },
    "reference": {
        title: "Справочный лист по подразделениям", fname: "Справочный_лист",
        body: function (c, cards) {
            cards.sort(cpw_meo_arm_Compare(["department", "last_name", "first_name", "middle_name"]));
            var s = "<p>" + cpw_meo_arm_Html(c.title) + "</p>";
            var rows = [], department = null;
            for (var i = 0; i <= cards.length; i++) {
                var d = i < cards.length ? cpw_meo_arm_Text(cards[i].department) : null;
                if (rows.length && d !== department) {
                    s += "<h3>" + (department == "" ? "Без подразделения" : cpw_meo_arm_Html(department)) + " (" + rows.length + " чел.)</h3>" +
                        cpw_meo_arm_HtmlTable(cpw_meo_arm_CardHead, rows);
                    rows = [];
                }
                department = d;
                if (i < cards.length)
                    rows.push(cpw_meo_arm_CardRow(cards[i], rows.length));
            }
            return s;
        }
    },
    "plan": {
        title: "Календарный план проведения периодического медицинского осмотра", fname: "Календарный_план",
        body: function (c, cards) {
            var counts = {}, names = [];
            for (var i = 0; i < cards.length; i++) {
                var d = cpw_meo_arm_Text(cards[i].department);
                if (counts[d] === undefined) {
                    counts[d] = { all: 0, woman: 0 };
                    names.push(d);
                }
                counts[d].all++;
                if (cards[i].sex == "f")
                    counts[d].woman++;
            }
            names.sort();
            var rows = [];
            for (i = 0; i < names.length; i++)
                rows.push([String(i + 1), names[i] == "" ? "Без подразделения" : names[i], String(counts[names[i]].all),
                    String(counts[names[i]].woman), "", ""]);
            return "<p>" + cpw_meo_arm_Html(c.title) + "</p>" +
                cpw_meo_arm_HtmlTable(["№", "Подразделение", "Работников", "Из них женщин", "Дата осмотра", "Примечание"], rows) +
                "<p>Всего работников: " + cards.length + "</p>" + cpw_meo_arm_Signature(c);
        }
    },
    "order": {
        title: "Приказ о проведении периодического медицинского осмотра", fname: "Приказ",
        body: function (c, cards) {
            var control = cpw_meo_arm_Text(c.agent_name) == "" ? "оставляю за собой" :
                "возложить на " + cpw_meo_arm_Case("ВинительныйПадеж", c.agent_position) + " " +
                cpw_meo_arm_Case("ВинительныйПадеж", c.agent_name);
            return "<p>" + cpw_meo_arm_Html(c.title) + "</p>" +
                "<h3>ПРИКАЗ</h3><p>«___» __________ 20__ г. № _____</p>" +
                "<p><b>О проведении периодического медицинского осмотра работников</b></p>" +
                "<p>В соответствии со статьёй 213 Трудового кодекса Российской Федерации ПРИКАЗЫВАЮ:</p>" +
                "<p>1. Провести периодический медицинский осмотр работников согласно поименному списку (" + cards.length + " чел.).</p>" +
                "<p>2. Руководителям подразделений обеспечить явку работников на медицинский осмотр.</p>" +
                "<p>3. Контроль за исполнением настоящего приказа " + control + ".</p>" +
                cpw_meo_arm_Signature(c);
        }
    }
};

// Строит отчёт и нажимает ссылку печати: программа забирает его через cpw_meo_arm_GetReportToPrint
function cpw_meo_arm_GenerateReport(name) {
    var report = cpw_meo_arm_Reports[name];
    if (!report) {
        alert("Неизвестный отчёт: " + name);
        return;
    }
    var title = cpw_meo_arm_Html(report.title);
    cpw_meo_arm_Report = {
        report_name: name,
        report_fname: report.fname,
        format: "html",
        content: "<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\"/><title>" + title +
            "</title></head><body><h2>" + title + "</h2>" +
            report.body(cpw_meo_arm_Customer(), cpw_meo_arm_Cards()) + "</body></html>"
    };
    document.getElementById("cpw-meo-arm-print").click();
}

function cpw_meo_arm_GetReportToPrint() {
    return cpw_meo_arm_Report;
}

// ---------------------------------------------------------------- запрос цен

function cpw_meo_arm_Xml(v) {
    return cpw_meo_arm_Text(v).replace(/&/g, "&amp;").replace(/</g, "&lt;").replace(/>/g, "&gt;");
}

function cpw_meo_arm_XmlElement(name, v) {
    return "<" + name + ">" + cpw_meo_arm_Xml(v) + "</" + name + ">";
}

function cpw_meo_arm_Age(birthday) {
    if (!cpw_meo_arm_IsDate(birthday))
        return 0;
    var p = birthday.split(".");
    var now = new Date();
    var age = now.getFullYear() - parseInt(p[2], 10);
    if (now.getMonth() + 1 < parseInt(p[1], 10) || (now.getMonth() + 1 == parseInt(p[1], 10) && now.getDate() < parseInt(p[0], 10)))
        age--;
    return age;
}

// Список контингента в том виде, в каком его пишет XmlSerializer (класс СписокКонтингента, файл .mec)
function cpw_meo_arm_ContingentXml() {
    var c = cpw_meo_arm_Customer();
    var s = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<СписокКонтингента>" +
        cpw_meo_arm_XmlElement("ВерсияФормата", "1") +
        "<Организация>" + cpw_meo_arm_XmlElement("Наименование", c.title) + cpw_meo_arm_XmlElement("ОГРН", c.ogrn) +
        cpw_meo_arm_XmlElement("ОКВЕД", c.okved) +
        cpw_meo_arm_XmlElement("БюджетнаяОрганизация", String(c.budget) == "0" ? "Нет" : "Да") +
        cpw_meo_arm_XmlElement("КонтактныйТелефон", c.phone) + cpw_meo_arm_XmlElement("EMail", c.email) +
        "<Адрес>" + cpw_meo_arm_XmlElement("Регион", c.address_province) + cpw_meo_arm_XmlElement("Город", c.address_city) +
        cpw_meo_arm_XmlElement("АдресВГороде", c.address) + "</Адрес></Организация><Сотрудники>";
    var cards = cpw_meo_arm_Cards();
    for (var i = 0; i < cards.length; i++) {
        var card = cards[i];
        var months = parseInt(card.experience, 10);
        s += "<Сотрудник><Профессия>" + cpw_meo_arm_XmlElement("Название", card.speciality) +
            cpw_meo_arm_XmlElement("СтажМесяцев", isNaN(months) ? "0" : String(months)) + "</Профессия>" +
            cpw_meo_arm_XmlElement("Пол", card.sex == "f" ? "Женский" : "Мужской") +
            cpw_meo_arm_XmlElement("ВозрастЛет", String(cpw_meo_arm_Age(card.birthday))) + "<ВредныеФакторы>";
        var numbers = cpw_meo_arm_Numbers(card.issues29).concat(cpw_meo_arm_Numbers(card.issues));
        for (var j = 0; j < numbers.length; j++)
            s += "<ВредныйФактор>" + cpw_meo_arm_XmlElement("Номер", numbers[j]) + "</ВредныйФактор>";
        s += "</ВредныеФакторы><ВидыРабот>";
        numbers = cpw_meo_arm_Numbers(card.works);
        for (j = 0; j < numbers.length; j++)
            s += "<ВидРаботы>" + cpw_meo_arm_XmlElement("Номер", numbers[j]) + "</ВидРаботы>";
        s += "</ВидыРабот></Сотрудник>";
    }
    return s + "</Сотрудники></СписокКонтингента>";
}

// Отправляет список контингента на meomarket (ExternalHelper, FormaData "price_request");
// адресатов (ЛПУ) подбирает meomarket, поэтому "Адресаты" пусто. Ответ придёт в ajax_callback (index.html)
function cpw_meo_arm_SendPriceRequest() {
    var c = cpw_meo_arm_Customer();
    var place = [cpw_meo_arm_Text(c.address_province), cpw_meo_arm_Text(c.address_city)].join(" ").replace(/^\s+|\s+$/g, "");
    window.external.ajax({
        url: cpw_meo_arm_base_meomarket_url + "price_request",
        type: "POST",
        FormaData: "price_request",
        data: {
            "Адресаты": "",
            "Комментарий": "Подобрать ЛПУ для периодического медицинского осмотра: " + cpw_meo_arm_Text(c.title) +
                (place != "" ? ", " + place : "") + ", работников: " + cpw_meo_arm_Cards().length,
            "СписокКонтингента": { "list.xml": cpw_meo_arm_ContingentXml() }
        }
    }, null);
    var answer = document.getElementById("cpw-meo-arm-price-answer");
    if (answer)
        answer.textContent = "Запрос цен отправлен, ждём ответа..";
}

// ---------------------------------------------------------------- загрузка

cpw_meo_arm_Content = cpw_meo_arm_Complete(cpw_meo_arm_EmptyContent());
cpw_meo_arm_Show();
(function () {
    var price = document.getElementById("cpw-meo-arm-price-request");
    if (price)
        price.onclick = function (e) {
            if (e && e.preventDefault)
                e.preventDefault();
            cpw_meo_arm_SendPriceRequest();
            return false;
        };
})();
document.getElementById("cpw-meo-extension-loaded").click();
