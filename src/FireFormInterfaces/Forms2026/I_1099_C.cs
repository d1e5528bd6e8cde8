/*
 * Properties of one 1099-C record: creditor fields, debtor fields with split name parts and a
 * business name, contact data and the box values, with the record key taken from IId. Text fields
 * are strings, while dates, amounts and checkboxes are nullable, so a missing value stays distinct
 * from zero or false.
 */
using System;

namespace FireFormInterfaces.Forms2026
{
    public interface I_1099_C : IId
    {
        string CREDITORS_federal_ID_no_ { get; set; }
        string CREDITORS_firstname_ { get; set; }
        string CREDITORS_lastname_ { get; set; }
        string CREDITORS_Name1_ { get; set; }
        string CREDITORS_address1_ { get; set; }
        string CREDITORS_address2_ { get; set; }
        string CREDITORS_city_ { get; set; }
        string CREDITORS_state_ { get; set; }
        string CREDITORS_ZIP_code_ { get; set; }
        string CREDITORS_country_ { get; set; }
        string CREDITORS_telephone_number_ { get; set; }
        string Creditors_email_ { get; set; }
        string CREDITORS_contact_name_ { get; set; }
        string DEBTORS_TIN_ { get; set; }
        string DEBTORS_Name1_ { get; set; }
        string DEBTORS_middle_ { get; set; }
        string DEBTORS_Name2_ { get; set; }
        string DEBTORS_suffix_ { get; set; }
        string DEBTORS_businessname_ { get; set; }
        string DEBTORS_Address1_ { get; set; }
        string DEBTORS_Address2_ { get; set; }
        string DEBTORS_city_ { get; set; }
        string DEBTORS_state_ { get; set; }
        string DEBTORS_country_ { get; set; }
        string DEBTORS_ZIP_ { get; set; }
        string Recipient_phone_ { get; set; }
        string Recipient_email_ { get; set; }
        DateTime? Date_identifiable_ { get; set; }
        /// <summary>
        /// A null amount counts as empty for IsEmpty and not as zero for IsZero, and the host's
        /// Report prints it as blank.
        /// </summary>
        decimal? Amount_debt_discharged_ { get; set; }
        decimal? Interest_included_ { get; set; }
        string Debt_description1_ { get; set; }
        bool? Debtor_liable_ { get; set; }
        string Identifiable_event_code_ { get; set; }
        decimal? Fair_market_value_ { get; set; }
        string Account_number_ { get; set; }
        /// <summary>
        /// Null and false both fail IsTrue and both print blank through FieldDataBool.
        /// </summary>
        bool? CORRECTED_ { get; set; }
        bool? VOID_ { get; set; }
    }
}
