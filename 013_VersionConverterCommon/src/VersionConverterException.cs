namespace VersionConverter.Common
{
    using System;

    /// <summary>
    /// Codes with which the version converter ends; an exception carries one of them.
    /// </summary>
    public enum ExitCode
    {
        Success = 0,
        WrongObjectParametersError = -2
    }

    /// <summary>
    /// A converter failure with its exit code; Comments holds the text that names the fault.
    /// </summary>
    public class VersionConverterException : Exception
    {
        public VersionConverterException(ExitCode code)
            : this((int)code, null)
        {
        }

        public VersionConverterException(int code, string comments)
        {
            Code = code;
            Comments = comments;
        }

        public int Code { get; }

        public string Comments { get; set; }

        public override string Message => Comments ?? base.Message;
    }
}
