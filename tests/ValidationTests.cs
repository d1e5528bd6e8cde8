/*
 * Checks _1099_C.Validate rule by rule. Its Message is a JSON object mapping each field name to
 * that field's messages joined by '|'. Each case starts from the valid form in Forms, changes one
 * or two fields, and expects a given message among the named fields' messages, ignoring any
 * others. AssertValid cases mark the accepting edge of a rule, such as the last allowed date or
 * the longest description.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using FireFormData.Forms2026;
using Xunit;

namespace Forms1099C.Tests
{
    public class ValidationTests
    {
        private static Dictionary<string, string> Errors(_1099_C form)
        {
            // Deserialized as strings, which the flag entries also fit since they are written as
            // "false".
            return JsonSerializer.Deserialize<Dictionary<string, string>>(form.Validate().Message);
        }

        // Changes a valid form, then expects `message` among the messages of each named field.
        private static void AssertRule(Action<_1099_C> change, string message, params string[] fields)
        {
            var form = Forms.Valid();
            change(form);
            var errors = Errors(form);
            foreach (string field in fields)
            {
                Assert.True(errors.ContainsKey(field), $"no message for {field}: {string.Join(", ", errors.Keys)}");
                // The message must equal one whole '|'-separated part, so any change of wording,
                // even an apostrophe, fails the test.
                Assert.Contains(message, errors[field].Split('|'));
            }
        }

        private static void AssertValid(Action<_1099_C> change)
        {
            var form = Forms.Valid();
            change(form);
            var result = form.Validate();
            // On failure, the JSON message shows what was rejected.
            Assert.True(result.IsValid, result.Message);
        }

        [Fact]
        public void ValidFormHasNoMessages()
        {
            var result = Forms.Valid(7).Validate();
            Assert.True(result.IsValid, result.Message);
            Assert.Equal(7, result.Id);
            // An empty set of messages is exactly this text, with two spaces between the braces.
            Assert.Equal("{  }", result.Message);
            Assert.True(result.isPayerValid && result.isRecipientValid);
        }

        [Fact]
        public void CreditorRequiredFieldsAndTinNameRules()
        {
            AssertRule(f => f.CREDITORS_federal_ID_no_ = null, "This field is required.", "CREDITORS_federal_ID_no_");
            // An EIN-form creditor TIN with an empty name gets the EIN wording; the undashed TIN
            // on the next line gets a shorter message.
            AssertRule(f => f.CREDITORS_Name1_ = "", "Payer's business or entity name is required when TIN type is EIN.", "CREDITORS_Name1_");
            AssertRule(f => { f.CREDITORS_federal_ID_no_ = "123456789"; f.CREDITORS_Name1_ = null; }, "Payer's business or entity name is required.", "CREDITORS_Name1_");
            // An SSN-form creditor TIN moves the name rule to the separate first-name and
            // last-name fields.
            AssertRule(f => f.CREDITORS_federal_ID_no_ = "111-22-3333", "Payer's first name is required if TIN type is SSN.", "CREDITORS_firstname_");
            // This message uses a typographic apostrophe, and the test must match it.
            AssertRule(f => f.CREDITORS_federal_ID_no_ = "111-22-3333", "Payer’s last name is required if TIN type is SSN.", "CREDITORS_lastname_");
            AssertRule(f => f.CREDITORS_Name1_ = "Lending @ Co", "Payer name may only contain A-Z, 0-9, hyphens, apostrophes, period, comma, and ampersand.", "CREDITORS_Name1_");
            // A blank address counts as missing.
            AssertRule(f => f.CREDITORS_address1_ = " ", "This field is required.", "CREDITORS_address1_");
            AssertRule(f => f.CREDITORS_address1_ = "000", "Please enter a valid Address.", "CREDITORS_address1_");
            AssertRule(f => f.CREDITORS_city_ = null, "This field is required.", "CREDITORS_city_");
            AssertRule(f => f.CREDITORS_state_ = null, "This field is required.", "CREDITORS_state_");
            AssertRule(f => f.CREDITORS_state_ = "ZZ", "Payer state or province is invalid", "CREDITORS_state_");
            AssertRule(f => f.CREDITORS_country_ = "CA", "Only US is accepted for Payer country.", "CREDITORS_country_");
            AssertRule(f => f.CREDITORS_ZIP_code_ = "6270", "Please enter a valid ZIP code.", "CREDITORS_ZIP_code_");
            // A missing telephone is reported as invalid, not with the required-field message.
            AssertRule(f => f.CREDITORS_telephone_number_ = null, "Please enter a valid Creditor Telephone no.", "CREDITORS_telephone_number_");
            // An SSN-form creditor passes once first and last names are given, even with the
            // business name still set.
            AssertValid(f => { f.CREDITORS_federal_ID_no_ = "111-22-3333"; f.CREDITORS_firstname_ = "Al"; f.CREDITORS_lastname_ = "Bo"; });
        }

        [Fact]
        public void DebtorSsnAndEinNameRules()
        {
            AssertRule(f => f.DEBTORS_TIN_ = "", "This field is required.", "DEBTORS_TIN_");
            AssertRule(f => f.DEBTORS_Name1_ = null, "Recipient's first name is required if TIN type is SSN.", "DEBTORS_Name1_");
            AssertRule(f => f.DEBTORS_Name2_ = null, "Recipient's last name is required if TIN type is SSN.", "DEBTORS_Name2_");
            // An EIN-form debtor TIN needs the business name field instead of first and last
            // names.
            AssertRule(f => f.DEBTORS_TIN_ = "12-3450000", "Recipient's business or entity name is required when TIN type is EIN.", "DEBTORS_businessname_");
            // With an undashed TIN and only a first name, the same message lands on both name
            // fields and on the business name field.
            AssertRule(f => { f.DEBTORS_TIN_ = "123450000"; f.DEBTORS_Name2_ = null; }, "You must enter either both first and last name or business or entity name.", "DEBTORS_Name1_", "DEBTORS_Name2_", "DEBTORS_businessname_");
            AssertRule(f => f.DEBTORS_Name2_ = "Pub#lic", "Recipient last name may only contain A-Z, 0-9, hyphens, apostrophes, period, comma, and ampersand.", "DEBTORS_Name2_");
            // The middle initial must be one letter, so a digit fails.
            AssertRule(f => f.DEBTORS_middle_ = "4", "Recipient's Middle Initial may only contain 1 alpha character.", "DEBTORS_middle_");
            // An EIN-form debtor with a business name and no personal names passes.
            AssertValid(f => { f.DEBTORS_TIN_ = "12-3450000"; f.DEBTORS_Name1_ = f.DEBTORS_Name2_ = null; f.DEBTORS_businessname_ = "Oak Bakery LLC"; });
        }

        [Fact]
        public void CountryStateZipPhoneAndEmailChecks()
        {
            AssertRule(f => f.DEBTORS_country_ = "XX", "Please enter a valid country code.", "DEBTORS_country_");
            // The valid form sets no debtor country, and with that, QC draws two different
            // messages on the state field.
            AssertRule(f => f.DEBTORS_state_ = "QC", "Please enter a valid state code.", "DEBTORS_state_");
            AssertRule(f => f.DEBTORS_state_ = "QC", "Recipient state or province is invalid", "DEBTORS_state_");
            // Canada as the country turns the state check to provinces, so IL fails.
            AssertRule(f => { f.DEBTORS_country_ = "CA"; f.DEBTORS_state_ = "IL"; }, "Please enter a valid Canadian Province or Territory code in Debtor Box 'State or province'.", "DEBTORS_state_");
            AssertRule(f => f.DEBTORS_ZIP_ = "123", "Please enter a valid ZIP code.", "DEBTORS_ZIP_");
            AssertRule(f => f.DEBTORS_city_ = "Peoria!", "Please enter a valid City.", "DEBTORS_city_");
            AssertRule(f => f.Recipient_phone_ = "111-111-1111", "Please enter a valid phone number.", "Recipient_phone_");
            // Outside the US and Canada the phone is still checked, and a letter in it fails.
            AssertRule(f => { f.DEBTORS_country_ = "UK"; f.DEBTORS_state_ = "LN"; f.Recipient_phone_ = "44 20 x"; }, "Please enter a valid phone number.", "Recipient_phone_");
            AssertRule(f => f.Recipient_email_ = "jane@", "Please enter a valid email.", "Recipient_email_");
            AssertRule(f => f.Creditors_email_ = "loans.firstlending.com", "Please enter a valid email.", "Creditors_email_");
            AssertRule(f => f.CREDITORS_telephone_number_ = "(000) 555-0142", "Please enter a valid phone number.", "CREDITORS_telephone_number_");
            // A Canadian province, postal code and phone together pass.
            AssertValid(f => { f.DEBTORS_country_ = "CA"; f.DEBTORS_state_ = "QC"; f.DEBTORS_ZIP_ = "H2X 1Y4"; f.Recipient_phone_ = "(514) 555-0199"; });
            // ZIP+4 and a dotted email address with subdomains pass.
            AssertValid(f => { f.DEBTORS_ZIP_ = "61602-1234"; f.Recipient_email_ = "jane.public@mail.example.com"; });
        }

        [Fact]
        public void Box1DateMustBeBetween1800And2026()
        {
            const string message = "Please enter a date in Box 1 that is between 1/1/1800 - 12/31/2026.";
            // A missing date gets the same range message as an out-of-range one.
            AssertRule(f => f.Date_identifiable_ = null, message, "Date_identifiable_");
            AssertRule(f => f.Date_identifiable_ = new DateTime(2027, 1, 1), message, "Date_identifiable_");
            AssertRule(f => f.Date_identifiable_ = new DateTime(1799, 12, 31), message, "Date_identifiable_");
            // Both ends of the range are inclusive.
            AssertValid(f => f.Date_identifiable_ = new DateTime(2026, 12, 31));
            AssertValid(f => f.Date_identifiable_ = new DateTime(1800, 1, 1));
        }

        [Fact]
        public void Box2Or7NeedsAnAmountGreaterThanZero()
        {
            const string message = "Please enter at least one amount greater than zero in Box 2 or 7.";
            // With Box 2 and Box 3 nulled, the message goes on Box 2 and on Fair_market_value_,
            // the Box 7 side of the rule.
            AssertRule(f => f.Amount_debt_discharged_ = f.Interest_included_ = null, message, "Amount_debt_discharged_", "Fair_market_value_");
            // Zero counts as no amount.
            AssertRule(f => { f.Amount_debt_discharged_ = 0; f.Interest_included_ = 0; f.Fair_market_value_ = 0; }, message, "Amount_debt_discharged_", "Fair_market_value_");
            // With only a zero Fair_market_value_, the message is checked on that field alone.
            AssertRule(f => { f.Amount_debt_discharged_ = null; f.Interest_included_ = null; f.Fair_market_value_ = 0; }, message, "Fair_market_value_");
            // An amount with three decimal places is rejected.
            AssertRule(f => f.Amount_debt_discharged_ = 10.555m, "Please enter a valid amount.", "Amount_debt_discharged_");
            AssertRule(f => f.Fair_market_value_ = -5m, "Please enter a valid amount.", "Fair_market_value_");
            // An 11-digit whole amount already breaks the Box 2 length limit.
            AssertRule(f => f.Amount_debt_discharged_ = 12345678901m, "You can only enter up to 12 numeric characters in Box 2.", "Amount_debt_discharged_");
            // Fair_market_value_ alone satisfies the at-least-one-amount rule.
            AssertValid(f => { f.Amount_debt_discharged_ = null; f.Interest_included_ = null; f.Fair_market_value_ = 250m; });
        }

        [Fact]
        public void Box3MustBeLessThanBox2()
        {
            const string message = "The amount in Box 3 must be less than the amount in Box 2.";
            // Equal amounts fail because Box 3 must be strictly less, and both fields get the
            // message.
            AssertRule(f => f.Interest_included_ = f.Amount_debt_discharged_, message, "Interest_included_", "Amount_debt_discharged_");
            // When Box 3 is larger, the message is checked on Box 3 only.
            AssertRule(f => f.Interest_included_ = 2000m, message, "Interest_included_");
            // One cent below Box 2's 1500.25 passes.
            AssertValid(f => f.Interest_included_ = 1500.24m);
        }

        [Fact]
        public void Box4DescriptionIsRequiredAndAtMost39Characters()
        {
            AssertRule(f => f.Debt_description1_ = "", "A description is required in Box 4.", "Debt_description1_");
            // 40 characters fail and 39 pass.
            AssertRule(f => f.Debt_description1_ = new string('d', 40), "Description in Box 4 may not be more than 39 characters.", "Debt_description1_");
            AssertValid(f => f.Debt_description1_ = new string('d', 39));
        }

        [Fact]
        public void Box6CodeIsAThroughH()
        {
            const string message = "Please enter a code in Box 6. Allowable codes are: A, B, C, D, E, F, G, and H.";
            AssertRule(f => f.Identifiable_event_code_ = "I", message, "Identifiable_event_code_");
            AssertRule(f => f.Identifiable_event_code_ = null, message, "Identifiable_event_code_");
            // A lowercase code is accepted.
            AssertValid(f => f.Identifiable_event_code_ = "a");
            AssertValid(f => f.Identifiable_event_code_ = "H");
        }

        [Fact]
        public void AccountNumberIsNotATin()
        {
            // The undashed digits match the debtor TIN 123-45-6789, so dashes are ignored in this
            // comparison.
            AssertRule(f => f.Account_number_ = "123456789", "Account number cannot be the debtor's TIN.", "Account_number_");
            // The creditor TIN matches as written.
            AssertRule(f => f.Account_number_ = "12-3456789", "Account number cannot be the creditor's TIN.", "Account_number_");
            // A leading hyphen breaks the must-start-with-a-letter-or-number rule.
            AssertRule(f => f.Account_number_ = "-778", "Only characters including A-Z, 0-9, hyphens ( - ), apostrophes ('), period (.), comma (,) and ampersand (&) can be used in Account Number. Must start with letter or number.", "Account_number_");
            // The account number is optional.
            AssertValid(f => f.Account_number_ = null);
        }

        [Fact]
        public void JsonNamesFailingFieldsWithPayerRecipientAndFormFlags()
        {
            var form = Forms.Valid();
            form.CREDITORS_city_ = "";
            form.DEBTORS_ZIP_ = "123";
            form.Debt_description1_ = null;
            var result = form.Validate();
            var errors = JsonSerializer.Deserialize<Dictionary<string, string>>(result.Message);
            Assert.False(result.IsValid);
            // Field entries come first in this order, then the two flags, then form, which joins
            // every message in the same order.
            Assert.Equal(new[] { "CREDITORS_city_", "DEBTORS_ZIP_", "Debt_description1_", "isPayerValid", "isRecipientValid", "form" }, errors.Keys.ToArray());
            // The flags are the string "false", and with one creditor and one debtor error both
            // are false.
            Assert.Equal("false", errors["isPayerValid"]);
            Assert.Equal("false", errors["isRecipientValid"]);
            Assert.False(result.isPayerValid || result.isRecipientValid);
            Assert.Equal("This field is required.|Please enter a valid ZIP code.|A description is required in Box 4.", errors["form"]);

            var formOnly = Forms.Valid();
            formOnly.Debt_description1_ = null;
            errors = Errors(formOnly);
            // When only the description fails, neither flag appears, so the flags are written only
            // when false.
            Assert.Equal(new[] { "Debt_description1_", "form" }, errors.Keys.ToArray());
        }
    }
}
