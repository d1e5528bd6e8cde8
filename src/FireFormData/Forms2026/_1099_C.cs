/*
 * Holds one record of the 1099-C form type: creditor and debtor text fields, a date, three decimal
 * amounts and several flags. Text passes through Truncate, with a per-field length, on both set
 * and get, and state, country and event-code values are upper-cased. Creditor and debtor fields
 * are also exposed through the generic payer and recipient interfaces. PayerToField and
 * RecipientToField map those interface member names back to this form's property names, so the
 * shared checks report errors against the form's own fields. Validate clears the shared error
 * list, runs the payer, recipient and form-specific checks (all appending through ValidateTrue),
 * then folds the failures into a hand-built JSON string. ToFieldData reads every property, plus
 * four computed name and address strings, into a flat list of named values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using FireFormCode;
using FireFormInterfaces;
using FireFormValidations;
using FireFormInterfaces.Forms2026;
using LanviLor;


namespace FireFormData.Forms2026
{
    [FormYear(2026)]
    [FormType("1099-C")]
    [DataObject]
    [DataOperationClass(typeof(_1099_C_DatabaseOperations))]

    public class _1099_C : I_1099_C, IId, IFormValidation, IFireFormPayer, IFireFormPayerContact, IFireFormPayerNames, IFireFormRecipient, IFireFormRecipientBusinessName
    {
      
        /// <summary>
        /// Backing fields for the string properties below. They are only reached through the
        /// properties, so every stored value has already passed through that property's Truncate
        /// and, where present, ToUpper.
        /// </summary>
        private string _CREDITORS_federal_ID_no_;      
        private string _CREDITORS_firstname_;      
        private string _CREDITORS_lastname_;      
        private string _CREDITORS_Name1_;      
        private string _CREDITORS_address1_;      
        private string _CREDITORS_address2_;      
        private string _CREDITORS_city_;      
        private string _CREDITORS_state_;      
        private string _CREDITORS_ZIP_code_;      
        private string _CREDITORS_country_;      
        private string _CREDITORS_telephone_number_;      
        private string _Creditors_email_;      
        private string _CREDITORS_contact_name_;      
        private string _DEBTORS_TIN_;      
        private string _DEBTORS_Name1_;      
        private string _DEBTORS_middle_;      
        private string _DEBTORS_Name2_;      
        private string _DEBTORS_suffix_;      
        private string _DEBTORS_businessname_;      
        private string _DEBTORS_Address1_;      
        private string _DEBTORS_Address2_;      
        private string _DEBTORS_city_;      
        private string _DEBTORS_state_;      
        private string _DEBTORS_country_;      
        private string _DEBTORS_ZIP_;      
        private string _Recipient_phone_;      
        private string _Recipient_email_;      
        private string _Debt_description1_;      
        private string _Identifiable_event_code_;      
        private string _Account_number_;      

        /// <summary>
        /// Empty array, so StateFilingList always yields an empty list for this form.
        /// </summary>
        private static readonly string[] StateFiling = { };

        /// <summary>
        /// Builds a new list on each call, so a caller that adds to the result leaves the static
        /// array untouched.
        /// </summary>
        public List<string> StateFilingList() => new List<string>(StateFiling);

        /// <summary>
        /// Shared by every check in this class: ValidateTrue and ValidateFalse append to it, and
        /// Validate clears it before each run and then reads it back.
        /// </summary>
        private List<ValidatorResult> _formErrors = new();

        /// <summary>
        /// Property names that count as payer or recipient fields. Validate uses them to decide
        /// whether a failing field sets isPayerValid or isRecipientValid to false. Being sets, they
        /// stay the same size when Validate runs more than once.
        /// </summary>
        private HashSet<string> _payerFields = new();
        private HashSet<string> _recipientFields = new();

        /// <summary>
        /// Both countries start as "US". A new form therefore already passes the required-country
        /// checks and the US-only payer country rule, and the US state and ZIP rules apply until
        /// the country is changed.
        /// </summary>
        public _1099_C()
        {
            
            CREDITORS_country_ = "US";
            DEBTORS_country_ = "US";
        }

        public long Id { get; set; }
        /// <summary>
        /// Each text property applies Truncate on both write and read with the same length. A value
        /// of any length can be assigned, and what is read back is capped, e.g. a 15-character TIN
        /// comes back as its first 11 characters.
        /// </summary>
        public string CREDITORS_federal_ID_no_ { get => _CREDITORS_federal_ID_no_?.Truncate(11); set => _CREDITORS_federal_ID_no_ = value?.Truncate(11); }
        public string CREDITORS_firstname_ { get => _CREDITORS_firstname_?.Truncate(20); set => _CREDITORS_firstname_ = value?.Truncate(20); }
        public string CREDITORS_lastname_ { get => _CREDITORS_lastname_?.Truncate(20); set => _CREDITORS_lastname_ = value?.Truncate(20); }
        public string CREDITORS_Name1_ { get => _CREDITORS_Name1_?.Truncate(40); set => _CREDITORS_Name1_ = value?.Truncate(40); }
        public string CREDITORS_address1_ { get => _CREDITORS_address1_?.Truncate(40); set => _CREDITORS_address1_ = value?.Truncate(40); }
        public string CREDITORS_address2_ { get => _CREDITORS_address2_?.Truncate(40); set => _CREDITORS_address2_ = value?.Truncate(40); }
        public string CREDITORS_city_ { get => _CREDITORS_city_?.Truncate(60); set => _CREDITORS_city_ = value?.Truncate(60); }
        /// <summary>
        /// State and country are truncated first and then upper-cased, so "ny" is stored as "NY".
        /// The state-code patterns in the validators rely on this, since they list upper-case codes
        /// only.
        /// </summary>
        public string CREDITORS_state_ { get => _CREDITORS_state_?.Truncate(25).ToUpper(); set => _CREDITORS_state_ = value?.Truncate(25).ToUpper(); }
        public string CREDITORS_ZIP_code_ { get => _CREDITORS_ZIP_code_?.Truncate(15); set => _CREDITORS_ZIP_code_ = value?.Truncate(15); }
        public string CREDITORS_country_ { get => _CREDITORS_country_?.Truncate(100).ToUpper(); set => _CREDITORS_country_ = value?.Truncate(100).ToUpper(); }
        public string CREDITORS_telephone_number_ { get => _CREDITORS_telephone_number_?.Truncate(15); set => _CREDITORS_telephone_number_ = value?.Truncate(15); }
        public string Creditors_email_ { get => _Creditors_email_?.Truncate(250); set => _Creditors_email_ = value?.Truncate(250); }
        public string CREDITORS_contact_name_ { get => _CREDITORS_contact_name_?.Truncate(35); set => _CREDITORS_contact_name_ = value?.Truncate(35); }
        public string DEBTORS_TIN_ { get => _DEBTORS_TIN_?.Truncate(11); set => _DEBTORS_TIN_ = value?.Truncate(11); }
        public string DEBTORS_Name1_ { get => _DEBTORS_Name1_?.Truncate(40); set => _DEBTORS_Name1_ = value?.Truncate(40); }
        public string DEBTORS_middle_ { get => _DEBTORS_middle_?.Truncate(1); set => _DEBTORS_middle_ = value?.Truncate(1); }
        public string DEBTORS_Name2_ { get => _DEBTORS_Name2_?.Truncate(40); set => _DEBTORS_Name2_ = value?.Truncate(40); }
        public string DEBTORS_suffix_ { get => _DEBTORS_suffix_?.Truncate(20); set => _DEBTORS_suffix_ = value?.Truncate(20); }
        public string DEBTORS_businessname_ { get => _DEBTORS_businessname_?.Truncate(40); set => _DEBTORS_businessname_ = value?.Truncate(40); }
        public string DEBTORS_Address1_ { get => _DEBTORS_Address1_?.Truncate(40); set => _DEBTORS_Address1_ = value?.Truncate(40); }
        public string DEBTORS_Address2_ { get => _DEBTORS_Address2_?.Truncate(40); set => _DEBTORS_Address2_ = value?.Truncate(40); }
        public string DEBTORS_city_ { get => _DEBTORS_city_?.Truncate(60); set => _DEBTORS_city_ = value?.Truncate(60); }
        public string DEBTORS_state_ { get => _DEBTORS_state_?.Truncate(25).ToUpper(); set => _DEBTORS_state_ = value?.Truncate(25).ToUpper(); }
        public string DEBTORS_country_ { get => _DEBTORS_country_?.Truncate(100).ToUpper(); set => _DEBTORS_country_ = value?.Truncate(100).ToUpper(); }
        public string DEBTORS_ZIP_ { get => _DEBTORS_ZIP_?.Truncate(15); set => _DEBTORS_ZIP_ = value?.Truncate(15); }
        public string Recipient_phone_ { get => _Recipient_phone_?.Truncate(25); set => _Recipient_phone_ = value?.Truncate(25); }
        public string Recipient_email_ { get => _Recipient_email_?.Truncate(100); set => _Recipient_email_ = value?.Truncate(100); }
        /// <summary>
        /// Checked in FormValidation with IsBetween against a fixed 1800 to 2026 range.
        /// </summary>
        public DateTime? Date_identifiable_ { get; set; }
        public decimal? Amount_debt_discharged_ { get; set; }
        public decimal? Interest_included_ { get; set; }
        public string Debt_description1_ { get => _Debt_description1_?.Truncate(120); set => _Debt_description1_ = value?.Truncate(120); }
        public bool? Debtor_liable_ { get; set; }
        /// <summary>
        /// Upper-cased but not truncated. Its allowed values, A through H, are enforced only in
        /// FormValidation, so "b" is accepted as "B" there.
        /// </summary>
        public string Identifiable_event_code_ { get => _Identifiable_event_code_?.ToUpper(); set => _Identifiable_event_code_ = value?.ToUpper(); }
        public decimal? Fair_market_value_ { get; set; }
        public string Account_number_ { get => _Account_number_?.Truncate(20); set => _Account_number_ = value?.Truncate(20); }
        /// <summary>
        /// Besides being emitted by ToFieldData, this flag feeds the Box 2 / Box 7 amount rule in
        /// FormValidation, where a true value makes that rule apply even when both amounts are
        /// empty.
        /// </summary>
        public bool? CORRECTED_ { get; set; }
        public bool? VOID_ { get; set; }

        /// <summary>
        /// Computed on every read from the truncated first and last names. It is not stored, so it
        /// always reflects the current field values.
        /// </summary>
        public string CREDITORS_combined_name_ => new PayerFullNameFormatter()
        {
            First = CREDITORS_firstname_,
            Last = CREDITORS_lastname_
        }.Format();
        /// <summary>
        /// Same as above for the debtor, combining first, middle initial, last name and suffix.
        /// </summary>
        public string DEBTORS_combined_name_ => new FullNameFormatter()
        {
            First = DEBTORS_Name1_,
            Middle = DEBTORS_middle_,
            Last = DEBTORS_Name2_,
            Suffix = DEBTORS_suffix_
        }.Format();
        /// <summary>
        /// Composes the creditor's city, state, ZIP and country into one string on each read. The
        /// parts come from the property getters, so they are already truncated and upper-cased.
        /// </summary>
        public string CREDITORS_city_state_country_zip_ => new CityStateZipCountryFormatter()
        {
            City = CREDITORS_city_,
            State = CREDITORS_state_,
            Zip = CREDITORS_ZIP_code_,
            Country = CREDITORS_country_
        }.Format();
        public string DEBTORS_city_state_country_zip_ => new CityStateZipCountryFormatter()
        {
            City = DEBTORS_city_,
            State = DEBTORS_state_,
            Zip = DEBTORS_ZIP_,
            Country = DEBTORS_country_
        }.Format();

        /// <summary>
        /// Explicit interface members let shared payer code read and write the creditor fields
        /// under generic names. Writes go through the public setters, so truncation and
        /// upper-casing still apply.
        /// </summary>
        string IFireFormPayer.TinNumber { get => CREDITORS_federal_ID_no_; set => CREDITORS_federal_ID_no_ = value; }
        string IFireFormPayer.Name { get => CREDITORS_Name1_; set => CREDITORS_Name1_ = value; }
        string IFireFormPayer.StreetAddress { get => CREDITORS_address1_; set => CREDITORS_address1_ = value; }
        string IFireFormPayer.StreetAddress2 { get => CREDITORS_address2_; set => CREDITORS_address2_ = value; }
        string IFireFormPayer.City { get => CREDITORS_city_; set => CREDITORS_city_ = value; }
        string IFireFormPayer.State { get => CREDITORS_state_; set => CREDITORS_state_ = value; }
        string IFireFormPayer.PostalCode { get => CREDITORS_ZIP_code_; set => CREDITORS_ZIP_code_ = value; }
        string IFireFormPayer.Country { get => CREDITORS_country_; set => CREDITORS_country_ = value; }
        string IFireFormPayer.PhoneNumber { get => CREDITORS_telephone_number_; set => CREDITORS_telephone_number_ = value; }
        string IFireFormPayer.Email { get => Creditors_email_; set => Creditors_email_ = value; }
        string IFireFormPayerContact.Contact { get => CREDITORS_contact_name_; set => CREDITORS_contact_name_ = value; }
        string IFireFormPayerNames.FirstName { get => CREDITORS_firstname_; set => CREDITORS_firstname_ = value; }
        string IFireFormPayerNames.LastName { get => CREDITORS_lastname_; set => CREDITORS_lastname_ = value; }
        /// <summary>
        /// Recipient interface members mapped to the debtor fields in the same way. Phone and email
        /// map to the Recipient_ properties.
        /// </summary>
        string IFireFormRecipient.TinNumber { get => DEBTORS_TIN_; set => DEBTORS_TIN_ = value; }
        string IFireFormRecipient.FirstName { get => DEBTORS_Name1_; set => DEBTORS_Name1_ = value; }
        string IFireFormRecipient.MiddleName { get => DEBTORS_middle_; set => DEBTORS_middle_ = value; }
        string IFireFormRecipient.LastName { get => DEBTORS_Name2_; set => DEBTORS_Name2_ = value; }
        string IFireFormRecipient.Suffix { get => DEBTORS_suffix_; set => DEBTORS_suffix_ = value; }
        string IFireFormRecipient.StreetAddress1 { get => DEBTORS_Address1_; set => DEBTORS_Address1_ = value; }
        string IFireFormRecipient.StreetAddress2 { get => DEBTORS_Address2_; set => DEBTORS_Address2_ = value; }
        string IFireFormRecipient.City { get => DEBTORS_city_; set => DEBTORS_city_ = value; }
        string IFireFormRecipient.State { get => DEBTORS_state_; set => DEBTORS_state_ = value; }
        string IFireFormRecipient.Country { get => DEBTORS_country_; set => DEBTORS_country_ = value; }
        string IFireFormRecipient.PostalCode { get => DEBTORS_ZIP_; set => DEBTORS_ZIP_ = value; }
        string IFireFormRecipient.PhoneNumber { get => Recipient_phone_; set => Recipient_phone_ = value; }
        string IFireFormRecipient.Email { get => Recipient_email_; set => Recipient_email_ = value; }
        string IFireFormRecipientBusinessName.BusinessName { get => DEBTORS_businessname_; set => DEBTORS_businessname_ = value; }

        /// <summary>
        /// Maps a payer interface member name to the property name of this form. nameof on an
        /// interface member yields only the simple name, e.g. nameof(payer.TinNumber) is
        /// "TinNumber", so the cases compare plain names.
        /// </summary>
        private string PayerToField(string payerFieldName)
        {
            // Payer and recipient names are handled in separate methods because both interfaces
            // have members named TinNumber, City, State and so on, which would collide in a single
            // switch.
            switch (payerFieldName)
            {
                case nameof(IFireFormPayer.TinNumber): return nameof(CREDITORS_federal_ID_no_);
                case nameof(IFireFormPayerNames.FirstName): return nameof(CREDITORS_firstname_);
                case nameof(IFireFormPayerNames.LastName): return nameof(CREDITORS_lastname_);
                case nameof(IFireFormPayer.Name): return nameof(CREDITORS_Name1_);
                case nameof(IFireFormPayer.StreetAddress): return nameof(CREDITORS_address1_);
                case nameof(IFireFormPayer.StreetAddress2): return nameof(CREDITORS_address2_);
                case nameof(IFireFormPayer.City): return nameof(CREDITORS_city_);
                case nameof(IFireFormPayer.State): return nameof(CREDITORS_state_);
                case nameof(IFireFormPayer.PostalCode): return nameof(CREDITORS_ZIP_code_);
                case nameof(IFireFormPayer.Country): return nameof(CREDITORS_country_);
                case nameof(IFireFormPayer.PhoneNumber): return nameof(CREDITORS_telephone_number_);
                case nameof(IFireFormPayer.Email): return nameof(Creditors_email_);
                case nameof(IFireFormPayerContact.Contact): return nameof(CREDITORS_contact_name_);                
            }
            // An unmapped name yields an empty string, so an error raised for such a member would
            // be grouped under an empty field key.
            return "";
        }

        /// <summary>
        /// Recipient counterpart of PayerToField, e.g. "LastName" maps to DEBTORS_Name2_ and
        /// "BusinessName" to DEBTORS_businessname_.
        /// </summary>
        private string RecipientToField(string recipientFieldName)
        {
            switch (recipientFieldName)
            {
                case nameof(IFireFormRecipient.TinNumber): return nameof(DEBTORS_TIN_);
                case nameof(IFireFormRecipient.FirstName): return nameof(DEBTORS_Name1_);
                case nameof(IFireFormRecipient.MiddleName): return nameof(DEBTORS_middle_);
                case nameof(IFireFormRecipient.LastName): return nameof(DEBTORS_Name2_);
                case nameof(IFireFormRecipient.Suffix): return nameof(DEBTORS_suffix_);
                case nameof(IFireFormRecipientBusinessName.BusinessName): return nameof(DEBTORS_businessname_);
                case nameof(IFireFormRecipient.StreetAddress1): return nameof(DEBTORS_Address1_);
                case nameof(IFireFormRecipient.StreetAddress2): return nameof(DEBTORS_Address2_);
                case nameof(IFireFormRecipient.City): return nameof(DEBTORS_city_);
                case nameof(IFireFormRecipient.State): return nameof(DEBTORS_state_);
                case nameof(IFireFormRecipient.Country): return nameof(DEBTORS_country_);
                case nameof(IFireFormRecipient.PostalCode): return nameof(DEBTORS_ZIP_);
                case nameof(IFireFormRecipient.PhoneNumber): return nameof(Recipient_phone_);
                case nameof(IFireFormRecipient.Email): return nameof(Recipient_email_);
                
            }
            return "";
        }

        /// <summary>
        /// Runs every rule, then builds the result. Each failing field becomes a key whose value is
        /// its distinct messages joined by "|". isPayerValid and isRecipientValid are added as the
        /// string "false" only when a field from the matching set failed. "form" holds all distinct
        /// messages. For example, if Creditors_email_ is "bad", the message is {
        /// "Creditors_email_":"Please enter a valid email.", "isPayerValid":"false", "form":"Please
        /// enter a valid email." }.
        /// </summary>
        public ValidationResult Validate()
        {
            // Without clearing, errors from an earlier call would be reported again.
            _formErrors.Clear();

            // These names must match the keys produced by PayerToField and RecipientToField, since
            // failures are matched to the sets by field name.
            _payerFields.Add(nameof(CREDITORS_federal_ID_no_));
            _payerFields.Add(nameof(CREDITORS_firstname_));
            _payerFields.Add(nameof(CREDITORS_lastname_));
            _payerFields.Add(nameof(CREDITORS_Name1_));
            _payerFields.Add(nameof(CREDITORS_address1_));
            _payerFields.Add(nameof(CREDITORS_address2_));
            _payerFields.Add(nameof(CREDITORS_city_));
            _payerFields.Add(nameof(CREDITORS_state_));
            _payerFields.Add(nameof(CREDITORS_ZIP_code_));
            _payerFields.Add(nameof(CREDITORS_country_));
            _payerFields.Add(nameof(CREDITORS_telephone_number_));
            _payerFields.Add(nameof(Creditors_email_));
            _payerFields.Add(nameof(CREDITORS_contact_name_));
            _recipientFields.Add(nameof(DEBTORS_TIN_));
            _recipientFields.Add(nameof(DEBTORS_Name1_));
            _recipientFields.Add(nameof(DEBTORS_middle_));
            _recipientFields.Add(nameof(DEBTORS_Name2_));
            _recipientFields.Add(nameof(DEBTORS_suffix_));
            _recipientFields.Add(nameof(DEBTORS_businessname_));
            _recipientFields.Add(nameof(DEBTORS_Address1_));
            _recipientFields.Add(nameof(DEBTORS_Address2_));
            _recipientFields.Add(nameof(DEBTORS_city_));
            _recipientFields.Add(nameof(DEBTORS_state_));
            _recipientFields.Add(nameof(DEBTORS_country_));
            _recipientFields.Add(nameof(DEBTORS_ZIP_));
            _recipientFields.Add(nameof(Recipient_phone_));
            _recipientFields.Add(nameof(Recipient_email_));


            // Both casts succeed for this class because it implements both interfaces. The
            // recipient check runs after the payer check, and form checks run last, so errors are
            // appended in that order.
            if (this is IFireFormPayer fireFormPayer)
            {
                PayerValidation(fireFormPayer);
            }
            if(this is IFireFormRecipient fireFormRecipient)
            {
                RecipientValidation(fireFormRecipient);
            }
            // Form-specific rules use the properties directly rather than the interfaces.
            FormValidation();
            // Construct validation response JSON
            bool formIsValid = true;
            bool payerIsValid = true;
            bool recipientIsValid = true;
            List<string> innerMessageList = new List<string>();
            HashSet<string> messageHashSet = new HashSet<string>();
            // Only failures (IsValid false) are grouped. Every entry ValidateTrue adds is already
            // a failure, so the filter matters only if valid results are ever added.
            var groupedValidators = _formErrors
               .Where(q => !q.IsValid)
               .GroupBy(q => q.Field, q => q, (key, g) => new { field = key, validators = g.ToList() });

            // Any group at all means at least one failing field, so the form is marked invalid
            // here.
            foreach (var group_field in groupedValidators)
            {
                formIsValid = false;

                List<string> fieldMessageList = new List<string>();

                //just grab the distinct messages

                foreach (var validator in group_field.validators.Distinct())
                {
                    // Keeps each message once per field while preserving first-seen order. The
                    // same message can reach a field from two rules or from repeated calls of a
                    // multi-field rule.
                    if (!fieldMessageList.Contains(validator.Message))
                        fieldMessageList.Add(validator.Message);
                    messageHashSet.Add(validator.Message);
                }

                // Several messages for one field are joined with "|", e.g. "A description is
                // required in Box 4.|..." if two rules fail on it.
                string message = string.Join("|", fieldMessageList);
                // A field can be in neither set, e.g. Amount_debt_discharged_, in which case it
                // affects only formIsValid.
                if (_payerFields.Contains(group_field.field))
                    payerIsValid = false;
                if (_recipientFields.Contains(group_field.field))
                    recipientIsValid = false;
                
                // Messages go into the string unescaped, so any message added to the rules must
                // not contain a double quote or backslash, or the text stops being valid JSON.
                innerMessageList.Add($"\"{group_field.field}\":\"{message}\"");                                   
            }      

            // The flag is written as the string "false" rather than a JSON boolean, and it is
            // omitted entirely when the payer side has no failures.
            if (!payerIsValid)
                innerMessageList.Add($"\"{nameof(ValidationResult.isPayerValid)}\":\"{false.ToString().ToLower()}\"");
            if (!recipientIsValid)
                innerMessageList.Add($"\"{nameof(ValidationResult.isRecipientValid)}\":\"{false.ToString().ToLower()}\"");
                     

            // form validation stuff;
            var errors = string.Join("|", messageHashSet);
            // "form" repeats every distinct message across all fields. It comes from a HashSet, so
            // the order of the joined messages is not guaranteed.
            if (errors.Length > 0)
                innerMessageList.Add($"\"form\":\"{errors}\"");

            // Entries are joined with ", " inside braces. An empty list yields "{  }".
            var message_json = "{ " + String.Join(", ", innerMessageList) + " }";
            // Id is passed through so the caller can tie the result to the stored record.
            return new ValidationResult(Id, formIsValid, message_json);
        }

        /// <summary>
        /// Rules specific to this form type. Each line states the failing condition, and a true
        /// result adds the message to every listed field.
        /// </summary>
        void FormValidation()
        {
            // The first three rules limit each amount to at most 10 integer digits with an
            // optional 1 or 2 decimal places and an optional leading minus. For example,
            // 12345678901 (11 digits) fails this pattern and gets the Box 2 message.
            ValidateTrue(!(Amount_debt_discharged_.IsEmpty<decimal>()) && !Amount_debt_discharged_.IsMatch(@"^-?([0-9]{1,10}[.][0-9]{1,2}|[0-9]{1,10}|^$)$"), "You can only enter up to 12 numeric characters in Box 2.", nameof(Amount_debt_discharged_));
            ValidateTrue(!(Interest_included_.IsEmpty<decimal>()) && !Interest_included_.IsMatch(@"^-?([0-9]{1,10}[.][0-9]{1,2}|[0-9]{1,10}|^$)$"), "You can only enter up to 12 numeric characters in Box 3.", nameof(Interest_included_));
            ValidateTrue(!(Fair_market_value_.IsEmpty<decimal>()) && !Fair_market_value_.IsMatch(@"^-?([0-9]{1,10}[.][0-9]{1,2}|[0-9]{1,10}|^$)$"), "You can only enter up to 12 numeric characters in Box 7.", nameof(Fair_market_value_));
            // This pattern has no optional minus, so text with a leading minus fails it. It also
            // rejects more than two decimal places, e.g. 12.345.
            ValidateTrue(!(Amount_debt_discharged_.IsEmpty<decimal>()) && !Amount_debt_discharged_.IsMatch(@"^\d+(\.?\d{1,2})?$"), "Please enter a valid amount.", nameof(Amount_debt_discharged_));
            ValidateTrue(!(Interest_included_.IsEmpty<decimal>()) && !Interest_included_.IsMatch(@"^\d+(\.?\d{1,2})?$"), "Please enter a valid amount.", nameof(Interest_included_));
            ValidateTrue(!(Fair_market_value_.IsEmpty<decimal>()) && !Fair_market_value_.IsMatch(@"^\d+(\.?\d{1,2})?$"), "Please enter a valid amount.", nameof(Fair_market_value_));
            // Fires when the Box 1 date falls outside the 1/1/1800 to 12/31/2026 range as judged
            // by IsBetween.
            ValidateTrue(!Date_identifiable_.IsBetween("01/01/1800", "12/31/2026"), "Please enter a date in Box 1 that is between 1/1/1800 - 12/31/2026.", nameof(Date_identifiable_));
            // Raises one message on both Box 2 and Box 7. It fires unless three conditions all
            // hold: CORRECTED_ is true or an amount is present, at least one amount is non-zero,
            // and the third group holds. It also fires when Box 7 is present and zero while Box 2
            // is zero or empty. For example, with Box 2 at 100 the three groups hold and the last
            // part needs Box 2 zero or empty, so no error. With neither amount and CORRECTED_ not
            // true, the first group fails and the error fires.
            ValidateTrue(!((CORRECTED_.IsTrue() || !Amount_debt_discharged_.IsEmpty<decimal>() || !Fair_market_value_.IsEmpty<decimal>()) && (!Amount_debt_discharged_.IsZero() || !Fair_market_value_.IsZero()) && (Amount_debt_discharged_.IsEmpty<decimal>() || !Amount_debt_discharged_.IsZero() || !Fair_market_value_.IsZero() && !Fair_market_value_.IsEmpty<decimal>())) || (!Fair_market_value_.IsEmpty<decimal>() && Fair_market_value_.IsZero() && (Amount_debt_discharged_.IsZero() || Amount_debt_discharged_.IsEmpty<decimal>())), "Please enter at least one amount greater than zero in Box 2 or 7.", nameof(Amount_debt_discharged_), nameof(Fair_market_value_));         
            // Box 3 may not reach Box 2 unless Box 3 is zero. For example, interest 500 with a
            // discharged amount of 400 flags both fields.
            ValidateTrue(!Interest_included_.IsZero() && Interest_included_.IsGreaterThanOrEqualTo(Amount_debt_discharged_), "The amount in Box 3 must be less than the amount in Box 2.", nameof(Interest_included_), nameof(Amount_debt_discharged_));
            // Box 4 is required.
            ValidateTrue(Debt_description1_.IsEmpty(), "A description is required in Box 4.", nameof(Debt_description1_));
            // The property keeps up to 120 characters, but this rule rejects anything over 39. A
            // 45-character description is stored intact and then fails here.
            ValidateTrue(!(Debt_description1_.IsEmpty()) && Debt_description1_.Length > 39, "Description in Box 4 may not be more than 39 characters.", nameof(Debt_description1_));
            // Box 6 is required and must be one of the single letters A through H. The setter has
            // already upper-cased it, so lower-case input passes.
            ValidateTrue(Identifiable_event_code_.IsEmpty() || (!Identifiable_event_code_.IsEqual("A") && !Identifiable_event_code_.IsEqual("B") && !Identifiable_event_code_.IsEqual("C") && !Identifiable_event_code_.IsEqual("D") && !Identifiable_event_code_.IsEqual("E") && !Identifiable_event_code_.IsEqual("F") && !Identifiable_event_code_.IsEqual("G") && !Identifiable_event_code_.IsEqual("H")), "Please enter a code in Box 6. Allowable codes are: A, B, C, D, E, F, G, and H.", nameof(Identifiable_event_code_));
            // Applies IsValidStateTerritory only when the country is US. Null values are treated
            // as empty strings so the calls have a string to work on.
            ValidateTrue((CREDITORS_country_ ?? "").ToUpper().IsEqual("US") && !(CREDITORS_state_ ?? "").ToUpper().IsValidStateTerritory(), "Payer state or province is invalid", nameof(CREDITORS_state_));           
            ValidateTrue((DEBTORS_country_ ?? "").ToUpper().IsEqual("US") && !(DEBTORS_state_ ?? "").ToUpper().IsValidStateTerritory(), "Recipient state or province is invalid", nameof(DEBTORS_state_));           
            // Compares digits only: both sides have every non-digit run removed. For example,
            // account "AB-12-3456789" and debtor TIN "12-3456789" both reduce to "123456789", so
            // the account is rejected.
            ValidateTrue(!Account_number_.IsEmpty() && !DEBTORS_TIN_.IsEmpty() && Regex.Replace(Account_number_, "[^0-9]+", "", RegexOptions.Compiled).IsEqual(Regex.Replace(DEBTORS_TIN_, "[^0-9]+", "", RegexOptions.Compiled)), "Account number cannot be the debtor's TIN.", nameof(Account_number_));
            // Same digit-only comparison against the creditor's TIN.
            ValidateTrue(!Account_number_.IsEmpty() && !CREDITORS_federal_ID_no_.IsEmpty() && Regex.Replace(Account_number_, "[^0-9]+", "", RegexOptions.Compiled).IsEqual(Regex.Replace(CREDITORS_federal_ID_no_, "[^0-9]+", "", RegexOptions.Compiled)), "Account number cannot be the creditor's TIN.", nameof(Account_number_));
            // Fails if any character is outside the listed set, or if the first character is not a
            // letter or digit. For example, "AB#1" fails on '#' and "-123" fails on its first
            // character. The IsEmpty guard runs first, so indexing [0] only happens on non-empty
            // input.
            ValidateTrue(!Account_number_.IsEmpty() && (Regex.IsMatch(Account_number_, "[^A-Za-z0-9-'.,&]", RegexOptions.Compiled) || Regex.IsMatch(Account_number_[0].ToString(), "[^A-Za-z0-9]", RegexOptions.Compiled)), "Only characters including A-Z, 0-9, hyphens ( - ), apostrophes ('), period (.), comma (,) and ampersand (&) can be used in Account Number. Must start with letter or number.", nameof(Account_number_));
            // For a Canadian debtor, a non-empty state must be one of the listed two-letter
            // province or territory codes. The state has already been upper-cased by its setter.
            ValidateTrue(DEBTORS_country_.IsMatch("CA") && !DEBTORS_state_.IsEmpty() && !DEBTORS_state_.IsMatch(@"^(AB|BC|MB|NB|NL|NS|NT|NU|ON|PE|QC|SK|YT)$"), "Please enter a valid Canadian Province or Territory code in Debtor Box 'State or province'.", nameof(DEBTORS_state_));
        }

        /// <summary>
        /// Runs the shared payer rules through the IFireFormPayer view. Error keys are translated
        /// with PayerToField, so they land on the CREDITORS_ property names.
        /// </summary>
        void PayerValidation(IFireFormPayer payer)
        {
            // The TIN is always required for the payer.
            ValidateTrue(payer.TinNumber.IsEmpty(), "This field is required.", PayerToField(nameof(payer.TinNumber)));

            // This class implements IFireFormPayerNames, so for this form the name rules in this
            // branch run and the else branch does not.
            if (this is IFireFormPayerNames fireFormPayerNames)
            {
                // TIN shape decides which name is required. "12-3456789" (two digits, dash, seven
                // digits) requires the business name, and "123-45-6789" (three-two-four) requires
                // first and last names.
                ValidateTrue(payer.Name.IsEmpty() && payer.TinNumber.IsMatch(@"^\d{2}-\d{7}$"), "Payer's business or entity name is required when TIN type is EIN.", PayerToField(nameof(payer.Name)));
                // A TIN in neither shape, e.g. "123456789" with no dashes, still requires the
                // business name.
                ValidateTrue(payer.Name.IsEmpty() && !payer.TinNumber.IsMatch(@"^\d{2}-\d{7}$") && !payer.TinNumber.IsMatch(@"^\d{3}-\d{2}-\d{4}$"), "Payer's business or entity name is required.", PayerToField(nameof(payer.Name)));
                // First and last names are checked separately so each missing one is reported on
                // its own field.
                ValidateTrue(fireFormPayerNames.FirstName.IsEmpty() && payer.TinNumber.IsMatch(@"^\d{3}-\d{2}-\d{4}$"), "Payer's first name is required if TIN type is SSN.", PayerToField(nameof(fireFormPayerNames.FirstName)));
                ValidateTrue(fireFormPayerNames.LastName.IsEmpty() && payer.TinNumber.IsMatch(@"^\d{3}-\d{2}-\d{4}$"), "Payer’s last name is required if TIN type is SSN.", PayerToField(nameof(fireFormPayerNames.LastName)));
            }
            else
                ValidateTrue(payer.Name.IsEmpty(), "Payer's name is required.", PayerToField(nameof(payer.Name)));

            // Once present, the name may contain only letters, digits, comma, period, ampersand,
            // apostrophe, hyphen and space.
            ValidateTrue(!payer.Name.IsEmpty() && !payer.Name.IsMatch(@"^[a-zA-Z0-9,.&'\- ]*$|^$"), "Payer name may only contain A-Z, 0-9, hyphens, apostrophes, period, comma, and ampersand.", PayerToField(nameof(payer.Name)));
            ValidateTrue(payer.StreetAddress.IsEmpty(), "This field is required.", PayerToField(nameof(payer.StreetAddress)));
            // Rejects an address made only of zeros, e.g. "000" or " 0 " after trimming.
            ValidateTrue(!payer.StreetAddress.IsEmpty() && payer.StreetAddress.Trim().IsMatch(@"^[0]+$"), "Please enter a valid Address.", PayerToField(nameof(payer.StreetAddress)));
            ValidateTrue(payer.Country.IsEmpty(), "This field is required.", PayerToField(nameof(payer.Country)));
            // Only the exact value US is accepted. The setter upper-cases, so "us" passes, while
            // the constructor's default already satisfies this.
            ValidateTrue(!payer.Country.IsEmpty() && !payer.Country.IsMatch(@"^(US)$"), "Only US is accepted for Payer country.", PayerToField(nameof(payer.Country)));
            ValidateTrue(payer.State.IsEmpty(), "This field is required.", PayerToField(nameof(payer.State)));
            // Checks the payer state against a fixed list of two-letter codes. Upper-casing by the
            // setter is what lets lower-case input match.
            ValidateTrue(!payer.State.IsEmpty() && !payer.State.IsMatch(@"^(AL|AK|AZ|AR|CA|CO|CT|DE|DC|FL|GA|HI|ID|IL|IN|IA|KS|KY|LA|ME|MD|MA|MI|MN|MS|MO|MT|NE|NV|NH|NJ|NM|NY|NC|ND|OH|OK|OR|PA|RI|SC|SD|TN|TX|UT|VT|VA|WA|WV|WI|WY|AS|GU|PR|VI|AA|AE|AP|FM|MP|MH|PW)$"), "Please enter a valid state code.", PayerToField(nameof(payer.State)));
            ValidateTrue(payer.City.IsEmpty(), "This field is required.", PayerToField(nameof(payer.City)));
            ValidateTrue(!payer.City.IsEmpty() && !payer.City.Trim().IsMatch(@"^[a-zA-Z0-9,.&'\- ]*$|^$"), "Please enter a valid City.", PayerToField(nameof(payer.City)));
            ValidateTrue(payer.PostalCode.IsEmpty(), "This field is required.", PayerToField(nameof(payer.PostalCode)));
            // ZIP format is skipped for forms that are I_1042_S. Otherwise a ZIP must be 5 digits,
            // 9 digits, or 5-4 with a dash, e.g. "12345-6789".
            if (!(this is I_1042_S))
            {
                ValidateTrue(!payer.PostalCode.IsEmpty() && !payer.PostalCode.IsMatch(@"^(\d{5})$|^(\d{9})$|^(\d{5})-(\d{4})$"), "Please enter a valid ZIP code.", PayerToField(nameof(payer.PostalCode)));
            }
            // Applies only when the country is empty, US or CA. The number must be 10 digits with
            // optional parentheses, dashes or spaces. It may not be a run such as 111-111-1111,
            // 987-654-3210 or 123-456-7890, and neither the area code nor the exchange may be 000.
            // For example, "(212) 555-0100" passes and "000-123-4567" fails.
            ValidateTrue(!payer.PhoneNumber.IsEmpty() && ((payer.Country.IsEmpty() || payer.Country.IsEqual("US") || payer.Country.IsEqual("CA")) && !payer.PhoneNumber.IsMatch(@"^(?!\(?111\)?-? *(111)-? *-?(1111))(?!\(?222\)?-? *(222)-? *-?(2222))(?!\(?333\)?-? *(333)-? *-?(3333))(?!\(?444\)?-? *(444)-? *-?(4444))(?!\(?555\)?-? *(555)-? *-?(5555))(?!\(?666\)?-? *(666)-? *-?(6666))(?!\(?777\)?-? *(777)-? *-?(7777))(?!\(?888\)?-? *(888)-? *-?(8888))(?!\(?999\)?-? *(999)-? *-?(9999))(?!\(?987\)?-? *(654)-? *-?(3210))(?!\(?123\)?-? *(456)-? *-?(7890))(?!\(?000\)?)\(?\d{3}\)?-? *(?!000)\d{3}-? *-?\d{4}$")), "Please enter a valid phone number.", PayerToField(nameof(payer.PhoneNumber)));
            ValidateTrue(!payer.Email.IsEmpty() && !payer.Email.IsMatch(@"^(([A-Za-z0-9~!#$%^&*_+{}|?’=/`](\.|-|\+){0,1})+[A-Za-z0-9~!#$%^&*_+{}|?’=/`]|[A-Za-z0-9])\@([A-Za-z0-9])+((-){0,1}[A-Za-z0-9]+)+((\.){1}[A-Za-z0-9]+)+$"), "Please enter a valid email.", PayerToField(nameof(payer.Email)));
            if (this is I_1099_MISC || this is I_1099_NEC || this is I_1099_B || this is I_1099_DIV || this is I_1099_INT || this is I_1099_R || this is I_1099_G)
            {
                ValidateTrue(payer.PhoneNumber.IsEmpty(), "Please enter a valid Payer Telephone no.", PayerToField(nameof(payer.PhoneNumber)));
            }
            if (this is IW_2 || this is IW_2C || this is I_1094_C || this is I_1095_C)
            {
                ValidateTrue(payer.PhoneNumber.IsEmpty(), "Please enter a valid Employer Telephone no.", PayerToField(nameof(payer.PhoneNumber)));
            }
            if (this is I_1098_T || this is I_1099_S || this is I_1099_K)
            {
                ValidateTrue(payer.PhoneNumber.IsEmpty(), "Please enter a valid Filer Telephone no.", PayerToField(nameof(payer.PhoneNumber)));
            }
            if (this is I_1095_B || this is I_5498_QA)
            {
                ValidateTrue(payer.PhoneNumber.IsEmpty(), "Please enter a valid Issuer Telephone no.", PayerToField(nameof(payer.PhoneNumber)));
            }
            if (this is I_5498)
            {
                ValidateTrue(payer.PhoneNumber.IsEmpty(), "Please enter a valid Trustee or Issuer Telephone no.", PayerToField(nameof(payer.PhoneNumber)));
            }
            if (this is I_5498_SA || this is I_941)
            {
                ValidateTrue(payer.PhoneNumber.IsEmpty(), "Please enter a valid Trustee Telephone no.", PayerToField(nameof(payer.PhoneNumber)));
            }
            if (this is I_1098)
            {
                ValidateTrue(payer.PhoneNumber.IsEmpty(), "Please enter a valid Lender Telephone no.", PayerToField(nameof(payer.PhoneNumber)));
            }
            // This class implements I_1099_C, so this check applies: a creditor phone number is
            // required. The other type checks around it add their own wording for other form
            // types.
            if (this is I_1099_C)
            {
                ValidateTrue(payer.PhoneNumber.IsEmpty(), "Please enter a valid Creditor Telephone no.", PayerToField(nameof(payer.PhoneNumber)));
            }
            if (this is I_1042_S)
            {
                ValidateTrue(payer.PhoneNumber.IsEmpty(), "Please enter a valid Witholding Agent Telephone no.", PayerToField(nameof(payer.PhoneNumber)));
            }
            if (this is I_940)
            {
                ValidateTrue(payer.PhoneNumber.IsEmpty(), "Please enter a valid Employer Telephone no.", PayerToField(nameof(payer.PhoneNumber)));
            }
        }

        /// <summary>
        /// Runs the shared recipient rules through the IFireFormRecipient view. Keys are translated
        /// by RecipientToField onto the DEBTORS_ and Recipient_ property names.
        /// </summary>
        void RecipientValidation(IFireFormRecipient recipient)
        {
            if (!(this is I_1095_B))
            {
                ValidateTrue(recipient.TinNumber.IsEmpty(), "This field is required.", RecipientToField(nameof(recipient.TinNumber)));
            }

            // Character rules run only when the value is present. Required-ness is handled by the
            // TIN-based rules below.
            ValidateTrue(!recipient.FirstName.IsEmpty() && !recipient.FirstName.IsMatch(@"^[a-zA-Z0-9,.&'\- ]*$|^$"), "Recipient first name may only contain A-Z, 0-9, hyphens, apostrophes, period, comma, and ampersand.", RecipientToField(nameof(recipient.FirstName)));

            // This class implements IFireFormRecipientBusinessName, so this branch is taken and
            // the plain last-name requirement in the else branch does not run.
            if (this is IFireFormRecipientBusinessName fireFormRecipientBusinessName)
            {
                // Same TIN shapes as the payer rules: "12-3456789" requires a business name, and
                // "123-45-6789" requires first and last names.
                ValidateTrue(fireFormRecipientBusinessName.BusinessName.IsEmpty() && recipient.TinNumber.IsMatch(@"^\d{2}-\d{7}$"), "Recipient's business or entity name is required when TIN type is EIN.", RecipientToField(nameof(fireFormRecipientBusinessName.BusinessName)));
                ValidateTrue(recipient.FirstName.IsEmpty() && recipient.TinNumber.IsMatch(@"^\d{3}-\d{2}-\d{4}$"), "Recipient's first name is required if TIN type is SSN.", RecipientToField(nameof(recipient.FirstName)));
                ValidateTrue(recipient.LastName.IsEmpty() && recipient.TinNumber.IsMatch(@"^\d{3}-\d{2}-\d{4}$"), "Recipient's last name is required if TIN type is SSN.", RecipientToField(nameof(recipient.LastName)));
                // When the TIN matches neither shape, either a business name or both first and
                // last names must be given. The message is added to all three fields, so each
                // shows it.
                ValidateTrue(fireFormRecipientBusinessName.BusinessName.IsEmpty() && (recipient.FirstName.IsEmpty() || recipient.LastName.IsEmpty()) && !recipient.TinNumber.IsMatch(@"^\d{3}-\d{2}-\d{4}$") && !recipient.TinNumber.IsMatch(@"^\d{2}-\d{7}$"), "You must enter either both first and last name or business or entity name.", RecipientToField(nameof(recipient.FirstName)), RecipientToField(nameof(recipient.LastName)), RecipientToField(nameof(fireFormRecipientBusinessName.BusinessName)));
            }
            else
                ValidateTrue(recipient.LastName.IsEmpty(), "Recipient's last name is required.", RecipientToField(nameof(recipient.LastName)));

            ValidateTrue(!recipient.LastName.IsEmpty() && !recipient.LastName.IsMatch(@"^[a-zA-Z0-9,.&'\- ]*$|^$"), "Recipient last name may only contain A-Z, 0-9, hyphens, apostrophes, period, comma, and ampersand.", RecipientToField(nameof(recipient.LastName)));
            // A middle initial may contain letters only. Its length is already capped at 1 by the
            // property.
            ValidateTrue(!recipient.MiddleName.IsEmpty() && !recipient.MiddleName.IsMatch(@"^[a-zA-Z]*$|^$"), "Recipient's Middle Initial may only contain 1 alpha character.", RecipientToField(nameof(recipient.MiddleName)));
            ValidateTrue(!recipient.Suffix.IsEmpty() && !recipient.Suffix.IsMatch(@"^[a-zA-Z0-9,.&'\- ]*$|^$"), "Recipient suffix may only contain A-Z, 0-9, hyphens, apostrophes, period, comma, and ampersand.", RecipientToField(nameof(recipient.Suffix)));
            ValidateTrue(recipient.StreetAddress1.IsEmpty(), "This field is required.", RecipientToField(nameof(recipient.StreetAddress1)));
            ValidateTrue(!recipient.StreetAddress1.IsEmpty() && recipient.StreetAddress1.Trim().IsMatch(@"^[0]+$"), "Please enter a valid Address.", RecipientToField(nameof(recipient.StreetAddress1)));
            ValidateTrue(recipient.Country.IsEmpty(), "This field is required.", RecipientToField(nameof(recipient.Country)));
            // The recipient country must be one of a fixed list of two-letter codes. Upper-casing
            // by the setter lets lower-case input match.
            ValidateTrue(!recipient.Country.IsEmpty() && !recipient.Country.IsMatch(@"^(AF|AX|AL|AG|AQ|AN|AO|AV|AY|AC|AR|AM|AA|AT|AS|AU|AJ|BF|BA|FQ|BG|BB|BO|BE|BH|BN|BD|BT|BL|BK|BC|BV|BR|IO|VI|BX|BU|UV|BM|BY|CB|CM|CA|CV|CJ|CT|CD|CI|CH|KT|IP|CK|CO|CN|CF|CG|CW|CR|CS|IV|HR|CU|UC|CY|EZ|DA|DX|DJ|DO|DR|TT|EC|EG|ES|EK|ER|EN|ET|FK|FO|FM|FJ|FI|FR|FP|FS|GB|GA|GG|GM|GH|GI|GR|GL|GJ|GQ|GT|GK|GV|PU|GY|HA|HM|VT|HO|HK|HQ|HU|IC|IN|ID|IR|IZ|EI|IS|IT|JM|JN|JA|DQ|JE|JQ|JO|KZ|KE|KQ|KR|KN|KS|KV|KU|KG|LA|LG|LE|LT|LI|LY|LS|LH|LU|MC|MK|MA|MI|MY|MV|ML|MT|IM|RM|MR|MP|MF|MX|MQ|MD|MN|MG|MJ|MH|MO|MZ|WA|NR|BQ|NP|NL|NC|NZ|NU|NG|NI|NE|NF|CQ|NO|MU|OC|PK|PS|LQ|PM|PP|PF|PA|PE|RP|PC|PL|PO|RQ|QA|RO|RS|RW|TB|RN|WS|SM|TP|SA|SG|RI|SE|SL|SN|NN|LO|SI|BP|SO|SF|SX|SP|PG|CE|SH|SC|ST|SB|VC|SU|NS|SV|WZ|SW|SZ|SY|TW|TI|TZ|TH|TO|TL|TN|TD|TS|TU|TX|TK|TV|UG|UP|AE|UK|US|UY|UZ|NH|VE|VM|VQ|WQ|WF|WI|YM|ZA|ZI|OD)$"), "Please enter a valid country code.", RecipientToField(nameof(recipient.Country)));
            // The state is required whatever the country, unlike the state-code check below, which
            // runs only for US.
            ValidateTrue(recipient.State.IsEmpty(), "This field is required.", RecipientToField(nameof(recipient.State)));
            // The state code list is enforced only when the country is exactly US.
            ValidateTrue(!recipient.Country.IsEmpty() && recipient.Country.IsEqual("US") && !recipient.State.IsEmpty() && !recipient.State.IsMatch(@"^(AL|AK|AZ|AR|CA|CO|CT|DE|DC|FL|GA|HI|ID|IL|IN|IA|KS|KY|LA|ME|MD|MA|MI|MN|MS|MO|MT|NE|NV|NH|NJ|NM|NY|NC|ND|OH|OK|OR|PA|RI|SC|SD|TN|TX|UT|VT|VA|WA|WV|WI|WY|AS|GU|PR|VI|AA|AE|AP|FM|MP|MH|PW)$"), "Please enter a valid state code.", RecipientToField(nameof(recipient.State)));
            ValidateTrue(recipient.City.IsEmpty(), "This field is required.", RecipientToField(nameof(recipient.City)));
            ValidateTrue(!recipient.City.IsEmpty() && !recipient.City.Trim().IsMatch(@"^[a-zA-Z0-9,.&'\- ]*$|^$"), "Please enter a valid City.", RecipientToField(nameof(recipient.City)));
            ValidateTrue(recipient.PostalCode.IsEmpty(), "This field is required.", RecipientToField(nameof(recipient.PostalCode)));
            if (!(this is I_1042_S))
            {
                // ZIP format is enforced only for US recipients. Any non-empty value passes for
                // other countries.
                ValidateTrue(!recipient.Country.IsEmpty() && recipient.Country.IsEqual("US") && !recipient.PostalCode.IsEmpty() && !recipient.PostalCode.IsMatch(@"^(\d{5})$|^(\d{9})$|^(\d{5})-(\d{4})$"), "Please enter a valid ZIP code.", RecipientToField(nameof(recipient.PostalCode)));
            }
            // Same strict 10-digit pattern as the payer phone, applied when the country is empty,
            // US or CA.
            ValidateTrue(!recipient.PhoneNumber.IsEmpty() && ((recipient.Country.IsEmpty() || recipient.Country.IsEqual("US") || recipient.Country.IsEqual("CA")) && !recipient.PhoneNumber.IsMatch("^(?!\\(?111\\)?-? *(111)-? *-?(1111))(?!\\(?222\\)?-? *(222)-? *-?(2222))(?!\\(?333\\)?-? *(333)-? *-?(3333))(?!\\(?444\\)?-? *(444)-? *-?(4444))(?!\\(?555\\)?-? *(555)-? *-?(5555))(?!\\(?666\\)?-? *(666)-? *-?(6666))(?!\\(?777\\)?-? *(777)-? *-?(7777))(?!\\(?888\\)?-? *(888)-? *-?(8888))(?!\\(?999\\)?-? *(999)-? *-?(9999))(?!\\(?987\\)?-? *(654)-? *-?(3210))(?!\\(?123\\)?-? *(456)-? *-?(7890))(?!\\(?000\\)?)\\(?\\d{3}\\)?-? *(?!000)\\d{3}-? *-?\\d{4}$")), "Please enter a valid phone number.", RecipientToField(nameof(recipient.PhoneNumber)));
            // Looser rule for other countries: an optional "+" followed by up to 19 digits,
            // spaces, parentheses or dashes, or up to 20 such characters without "+". An empty
            // country satisfies both this and the rule above, so it is checked against both
            // patterns.
            ValidateTrue(!recipient.PhoneNumber.IsEmpty() && ((recipient.Country.IsEmpty() || !recipient.Country.IsEqual("US") && !recipient.Country.IsEqual("CA")) && !recipient.PhoneNumber.IsMatch(@"^([+][\d\s\(\)-]{1,19}|[\d\s\(\)-]{1,20})$")), "Please enter a valid phone number.", RecipientToField(nameof(recipient.PhoneNumber)));
            // Same email pattern as the payer rule.
            ValidateTrue(!recipient.Email.IsEmpty() && !recipient.Email.IsMatch(@"^(([A-Za-z0-9~!#$%^&*_+{}|?’=/`](\.|-|\+){0,1})+[A-Za-z0-9~!#$%^&*_+{}|?’=/`]|[A-Za-z0-9])\@([A-Za-z0-9])+((-){0,1}[A-Za-z0-9]+)+((\.){1}[A-Za-z0-9]+)+$"), "Please enter a valid email.", RecipientToField(nameof(recipient.Email)));
        }

        /// <summary>
        /// Adds one failure per listed field when the condition is true. A rule naming three fields
        /// produces three entries with the same message, and Validate later groups them per field.
        /// </summary>
        private void ValidateTrue(bool trueExpression, string message, params string[] fields)
        {
            if (trueExpression)
            {
                foreach (string field in fields)
                {
                    _formErrors.Add(new ValidatorResult(false, message, field));
                }
            }
        }
        /// <summary>
        /// Inverse of ValidateTrue: records the failure when the expression is false.
        /// </summary>
        private void ValidateFalse(bool falseExpression, string message, params string[] fields)
        {
            if (!falseExpression)
            {
                foreach (string field in fields)
                {
                    _formErrors.Add(new ValidatorResult(false, message, field));
                }
            }
        }

        /// <summary>
        /// Values are read through the getters, so truncated and upper-cased forms are emitted.
        /// Each name is the property name followed by "#". The list ends with the four computed
        /// strings, which are rebuilt by their formatters on this call.
        /// </summary>
        public List<FieldData> ToFieldData()
        {
            var fields = new List<FieldData>();
            // String, date, decimal and bool values use the matching FieldData subclass, so
            // nullable values keep their null rather than being turned into text here.
            fields.Add(new FieldDataString() { Name = $"CREDITORS_federal_ID_no_#", Value = CREDITORS_federal_ID_no_ });
            fields.Add(new FieldDataString() { Name = $"CREDITORS_firstname_#", Value = CREDITORS_firstname_ });
            fields.Add(new FieldDataString() { Name = $"CREDITORS_lastname_#", Value = CREDITORS_lastname_ });
            fields.Add(new FieldDataString() { Name = $"CREDITORS_Name1_#", Value = CREDITORS_Name1_ });
            fields.Add(new FieldDataString() { Name = $"CREDITORS_address1_#", Value = CREDITORS_address1_ });
            fields.Add(new FieldDataString() { Name = $"CREDITORS_address2_#", Value = CREDITORS_address2_ });
            fields.Add(new FieldDataString() { Name = $"CREDITORS_city_#", Value = CREDITORS_city_ });
            fields.Add(new FieldDataString() { Name = $"CREDITORS_state_#", Value = CREDITORS_state_ });
            fields.Add(new FieldDataString() { Name = $"CREDITORS_ZIP_code_#", Value = CREDITORS_ZIP_code_ });
            fields.Add(new FieldDataString() { Name = $"CREDITORS_country_#", Value = CREDITORS_country_ });
            fields.Add(new FieldDataString() { Name = $"CREDITORS_telephone_number_#", Value = CREDITORS_telephone_number_ });
            fields.Add(new FieldDataString() { Name = $"Creditors_email_#", Value = Creditors_email_ });
            fields.Add(new FieldDataString() { Name = $"CREDITORS_contact_name_#", Value = CREDITORS_contact_name_ });
            fields.Add(new FieldDataString() { Name = $"DEBTORS_TIN_#", Value = DEBTORS_TIN_ });
            fields.Add(new FieldDataString() { Name = $"DEBTORS_Name1_#", Value = DEBTORS_Name1_ });
            fields.Add(new FieldDataString() { Name = $"DEBTORS_middle_#", Value = DEBTORS_middle_ });
            fields.Add(new FieldDataString() { Name = $"DEBTORS_Name2_#", Value = DEBTORS_Name2_ });
            fields.Add(new FieldDataString() { Name = $"DEBTORS_suffix_#", Value = DEBTORS_suffix_ });
            fields.Add(new FieldDataString() { Name = $"DEBTORS_businessname_#", Value = DEBTORS_businessname_ });
            fields.Add(new FieldDataString() { Name = $"DEBTORS_Address1_#", Value = DEBTORS_Address1_ });
            fields.Add(new FieldDataString() { Name = $"DEBTORS_Address2_#", Value = DEBTORS_Address2_ });
            fields.Add(new FieldDataString() { Name = $"DEBTORS_city_#", Value = DEBTORS_city_ });
            fields.Add(new FieldDataString() { Name = $"DEBTORS_state_#", Value = DEBTORS_state_ });
            fields.Add(new FieldDataString() { Name = $"DEBTORS_country_#", Value = DEBTORS_country_ });
            fields.Add(new FieldDataString() { Name = $"DEBTORS_ZIP_#", Value = DEBTORS_ZIP_ });
            fields.Add(new FieldDataString() { Name = $"Recipient_phone_#", Value = Recipient_phone_ });
            fields.Add(new FieldDataString() { Name = $"Recipient_email_#", Value = Recipient_email_ });
            fields.Add(new FieldDataDate() { Name = $"Date_identifiable_#", Value = Date_identifiable_ });
            fields.Add(new FieldDataDecimal() { Name = $"Amount_debt_discharged_#", Value = Amount_debt_discharged_ });
            fields.Add(new FieldDataDecimal() { Name = $"Interest_included_#", Value = Interest_included_ });
            fields.Add(new FieldDataString() { Name = $"Debt_description1_#", Value = Debt_description1_ });
            fields.Add(new FieldDataBool() { Name = $"Debtor_liable_#", Value = Debtor_liable_ });
            fields.Add(new FieldDataString() { Name = $"Identifiable_event_code_#", Value = Identifiable_event_code_ });
            fields.Add(new FieldDataDecimal() { Name = $"Fair_market_value_#", Value = Fair_market_value_ });
            fields.Add(new FieldDataString() { Name = $"Account_number_#", Value = Account_number_ });
            fields.Add(new FieldDataBool() { Name = $"CORRECTED_#", Value = CORRECTED_ });
            fields.Add(new FieldDataBool() { Name = $"VOID_#", Value = VOID_ });
            // The combined names and address lines are derived from the fields above and are not
            // stored, so they always match the current values.
            fields.Add(new FieldDataString() { Name = $"CREDITORS_combined_name_#", Value = CREDITORS_combined_name_ });
            fields.Add(new FieldDataString() { Name = $"DEBTORS_combined_name_#", Value = DEBTORS_combined_name_ });
            fields.Add(new FieldDataString() { Name = $"CREDITORS_city_state_country_zip_#", Value = CREDITORS_city_state_country_zip_ });
            fields.Add(new FieldDataString() { Name = $"DEBTORS_city_state_country_zip_#", Value = DEBTORS_city_state_country_zip_ });
            return fields;
        }

        /// <summary>
        /// Removes a leading underscore only when a digit follows it, e.g. "_1099_C" becomes
        /// "1099_C" while "_abc" and "_" are returned unchanged. A null argument throws on the
        /// Length access.
        /// </summary>
        string StripLeadingUnderscore(string value)
        {
            if (value.Length >= 2 && value[0] == '_' && char.IsDigit(value[1]))
                return value.Substring(1);
            return value;
        }

    }
}
