/*
 * Builds one 1099-C that passes every validation rule, so a test can change a field or two and see
 * only that change's effect. The creditor TIN is in EIN form with a business name, and the debtor
 * TIN is in SSN form with first and last names. Box 3 is below Box 2 and the Box 6 code is G. The
 * database tests rely on these exact values.
 */
using System;
using FireFormData.Forms2026;

namespace Forms1099C.Tests
{
    internal static class Forms
    {
        // A complete, valid 1099-C.
        public static _1099_C Valid(long id = 1)
        {
            return new _1099_C
            {
                Id = id,
                CREDITORS_federal_ID_no_ = "12-3456789",
                CREDITORS_Name1_ = "First Lending Co",
                CREDITORS_address1_ = "100 Main St",
                CREDITORS_city_ = "Springfield",
                CREDITORS_state_ = "IL",
                CREDITORS_ZIP_code_ = "62701",
                CREDITORS_telephone_number_ = "217-555-0142",
                Creditors_email_ = "loans@firstlending.com",
                DEBTORS_TIN_ = "123-45-6789",
                DEBTORS_Name1_ = "Jane",
                DEBTORS_middle_ = "Q",
                DEBTORS_Name2_ = "Public",
                DEBTORS_Address1_ = "200 Oak Ave",
                DEBTORS_city_ = "Peoria",
                DEBTORS_state_ = "IL",
                DEBTORS_ZIP_ = "61602",
                Date_identifiable_ = new DateTime(2026, 3, 15),
                Amount_debt_discharged_ = 1500.25m,
                Interest_included_ = 100m,
                Debt_description1_ = "Credit card debt",
                Identifiable_event_code_ = "G",
                Account_number_ = "ACCT-778",
                Debtor_liable_ = true
            };
        }
    }
}
