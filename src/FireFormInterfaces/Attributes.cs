/*
 * Class-level attributes that let a host find a form module's classes by reflection. Form type and
 * year pick the classes, and DataObject marks the form data class. DataOperationClass points from
 * that class to the class that runs its database operations, and Print marks print classes and
 * names their output file.
 */
using System;

namespace FireFormInterfaces
{
    [AttributeUsage(AttributeTargets.Class)]
    public class FormTypeAttribute : Attribute
    {
        public FormTypeAttribute(string formType)
        {
            FormType = formType;
        }

        public string FormType { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class FormYearAttribute : Attribute
    {
        /// <summary>
        /// The year is a short, so a host that compares it with an int literal such as 2026
        /// compares promoted values.
        /// </summary>
        public FormYearAttribute(short formYear)
        {
            FormYear = formYear;
        }

        public short FormYear { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DataObjectAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DataOperationClassAttribute : Attribute
    {
        public DataOperationClassAttribute(Type operationClass)
        {
            OperationClass = operationClass;
        }

        public Type OperationClass { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DataOperationsAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PrintAttribute : Attribute
    {
        public PrintAttribute(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; }
    }
}
