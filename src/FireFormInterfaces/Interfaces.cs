/*
 * Contracts between a host and a form module. IId gives each record a numeric key, and
 * IFormValidation checks a record. The payer and recipient interfaces describe the party fields.
 * The database pair lets the host hand over an open connection, then select, insert, update and
 * delete lists of form objects, each call returning a DatabaseOperationResult.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace FireFormInterfaces
{
    public interface IId
    {
        long Id { get; set; }
    }

    public interface IFormValidation
    {
        ValidationResult Validate();
    }

    public interface IFireFormPayer
    {
        string TinNumber { get; set; }
        string Name { get; set; }
        string StreetAddress { get; set; }
        string StreetAddress2 { get; set; }
        string City { get; set; }
        string State { get; set; }
        string PostalCode { get; set; }
        string Country { get; set; }
        string PhoneNumber { get; set; }
        string Email { get; set; }
    }

    public interface IFireFormPayerContact
    {
        string Contact { get; set; }
    }

    public interface IFireFormPayerNames
    {
        string FirstName { get; set; }
        string LastName { get; set; }
    }

    public interface IFireFormRecipient
    {
        string TinNumber { get; set; }
        string FirstName { get; set; }
        string MiddleName { get; set; }
        string LastName { get; set; }
        string Suffix { get; set; }
        string StreetAddress1 { get; set; }
        string StreetAddress2 { get; set; }
        string City { get; set; }
        string State { get; set; }
        string Country { get; set; }
        string PostalCode { get; set; }
        string PhoneNumber { get; set; }
        string Email { get; set; }
    }

    public interface IFireFormRecipientBusinessName
    {
        string BusinessName { get; set; }
    }

    // The connection (and transaction, when there is one) that the host hands to a database class.
    public interface IDatabaseConnection
    {
        /// <summary>
        /// Getters only here, so an implementer may add setters, as the host's HostConnection does.
        /// </summary>
        SqlConnection Connection { get; }
        SqlTransaction Transaction { get; }
    }

    public interface IDatabaseOperations
    {
        /// <summary>
        /// Both delegates default to null, so a caller can set one, both or neither.
        /// </summary>
        void SetEncryptionMethods(Func<string, string> encrypt = null, Func<string, string> decrypt = null);
        void SetConnection(IDatabaseConnection connection);
        DatabaseOperationResult Select(List<object> dataItems);
        DatabaseOperationResult Insert(List<object> dataItems);
        DatabaseOperationResult Update(List<object> dataItems);
        DatabaseOperationResult Delete(List<object> dataItems);
        /// <summary>
        /// Items are typed object so one contract serves every form class, and the host passes its
        /// concrete data objects in such lists.
        /// </summary>
        List<object> ExtractOperableItems(List<object> objects);
    }
}
