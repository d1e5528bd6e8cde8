/*
 * Result carriers: ValidationResult holds one record's check, and DatabaseOperationResult holds a
 * database call's outcome with its exception and SQL text. A helper cuts a list into fixed-size
 * batches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FireFormInterfaces
{
    public class ValidationResult
    {
        public ValidationResult(long id, bool isValid, string message)
        {
            Id = id;
            IsValid = isValid;
            Message = message;
        }

        public long Id { get; }
        public bool IsValid { get; }
        public string Message { get; }
        /// <summary>
        /// Found by plain text search of Message: text containing "isPayerValid":"false" gives
        /// false, anything else gives true, and a null Message throws.
        /// </summary>
        public bool isPayerValid => !Message.Contains($"\"{nameof(isPayerValid)}\":\"false\"");
        public bool isRecipientValid => !Message.Contains($"\"{nameof(isRecipientValid)}\":\"false\"");
    }

    public class DatabaseOperationResult
    {
        public DatabaseOperationResult(bool success)
        {
            Success = success;
        }

        public DatabaseOperationResult(bool success, Exception exception, string sql)
        {
            Success = success;
            Exception = exception;
            Sql = sql;
        }

        public bool Success { get; }
        public Exception Exception { get; }
        public string Sql { get; }
    }

    public static class SplitItemsByFormtype
    {
        public static List<List<object>> ChunkBy(List<object> items, int chunkSize)
        {
            // Example: five items with chunkSize 2 give lists of 2, 2 and 1. An empty list gives
            // no lists, and a chunkSize below 1 throws ArgumentOutOfRangeException.
            return items.Chunk(chunkSize).Select(chunk => chunk.ToList()).ToList();
        }
    }
}
