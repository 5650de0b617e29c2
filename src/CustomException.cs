/*
 * Carries a printer-library error as an exception that holds a code from ErrorCodes and a separate
 * additional description string. Two constructors store a code plus either a fixed resolved text
 * or the caller's text. The message-only constructor instead passes its text to Exception and
 * leaves the code at its default. ToString builds its text from the code's name and a per-code
 * description chosen by DescribeErrorCode.
 */
using System;
using Custom.RenraNia.Printing;
namespace Custom.RenraNia
{
    public class CustomException : Exception
    {
        /// <summary>
        /// Zero, meaning ERR_GENERIC, until a constructor sets it; the message-only constructor
        /// never sets it.
        /// </summary>
        private CustomException.ErrorCodes erErrorCode;
        private string erDescr;

        /// <summary>
        /// ERR_GENERIC through ERR_DATABARCODE are numbered 0 to 9 in order, while the warning
        /// stands apart at 161, so a code added after ERR_DATABARCODE would take 10, not 162.
        /// </summary>
        public enum ErrorCodes
        {
            ERR_GENERIC,
            ERR_WRONGPICTURE,
            ERR_WRONGPARAMETERVALUE,
            ERR_PRINTERNOTCONNECTED,
            ERR_PRINTERCOMMUNICATIONERROR,
            ERR_WRONGPRINTERFONT,
            ERR_DEVICENOTSUPPORTED,
            ERR_DEVICENOTRECOGNIZED,
            ERR_INITCOMMUNICATIONERROR,
            ERR_DATABARCODE,

            WNG_UNSUPPORTEDFUNCTION = 161
        }

        private CustomException.ErrorCodes ErrorCode
        {
            get
            {
                return erErrorCode;
            }
            set
            {
                erErrorCode = value;
            }
        }

        private string Descr
        {
            get
            {
                return erDescr;
            }
            set
            {
                erDescr = value;
            }
        }

        /// <summary>
        /// Descr receives one fixed resolved string, not anything derived from errorCode, so every
        /// code built this way shares the same additional description.
        /// </summary>
        public CustomException(CustomException.ErrorCodes errorCode)
        {
            this.ErrorCode = errorCode;
            this.Descr = LockedStringList.ResolveString(8, 1599334967, 7L);
        }

        public CustomException(CustomException.ErrorCodes errorCode, string strAddErrorDescr)
        {
            this.ErrorCode = errorCode;
            this.Descr = strAddErrorDescr;
        }

        /// <summary>
        /// Only the base message is set, so ErrorCode stays ERR_GENERIC and Descr stays null;
        /// GetAdditionalErrorDescription returns null for exceptions built this way.
        /// </summary>
        public CustomException(string strMessage)
            : base(strMessage)
        {
        }

        public CustomException.ErrorCodes GetErrorCode()
        {
            return this.ErrorCode;
        }

        /// <summary>
        /// Joins resolved separator strings with the code's enum name, for example ERR_WRONGPICTURE
        /// or the bare number for an undefined value, and its description; neither Descr nor the
        /// base message appears in the result.
        /// </summary>
        public override string ToString()
        {
            return LockedStringList.ResolveString(5, 1599335212, 10L) + this.ErrorCode + DeepSeaObfuscator.ObfuscationAttribute.DecodeString(1532034025, 6L, 5, null) + this.DescribeErrorCode(this.ErrorCode) + LockedStringList.ResolveString(7, 1599335176, 11L);
        }

        public string GetAdditionalErrorDescription()
        {
            return this.Descr;
        }

        private string DescribeErrorCode(CustomException.ErrorCodes errorCode)
        {
            // Kept for any code without a case below: ERR_GENERIC, ERR_DATABARCODE, and any value
            // cast from a number the enum does not define.
            string description = LockedStringList.ResolveString(8, 1599334967, 2L);

            switch (errorCode)
            {
                case CustomException.ErrorCodes.ERR_WRONGPICTURE:
                    description = LockedStringList.ResolveString(8, 1599335171, 12L);
                    break;
                case CustomException.ErrorCodes.ERR_WRONGPARAMETERVALUE:
                    description = ApiHelpers.DecodeString(903870051, 7, 19);
                    break;
                case CustomException.ErrorCodes.ERR_PRINTERNOTCONNECTED:
                    description = DeepSeaObfuscator.ObfuscationAttribute.DecodeString(1532034033, 10L, 6, null);
                    break;
                case CustomException.ErrorCodes.ERR_PRINTERCOMMUNICATIONERROR:
                    description = LockedStringList.ResolveString(4, 1599335423, 12L);
                    break;
                case CustomException.ErrorCodes.ERR_WRONGPRINTERFONT:
                    description = ApiHelpers.DecodeString(903870354, 0, 14);
                    break;
                case CustomException.ErrorCodes.ERR_DEVICENOTSUPPORTED:
                    description = DeepSeaObfuscator.ObfuscationAttribute.DecodeString(1532033998, 0L, 2, null);
                    break;
                case CustomException.ErrorCodes.ERR_DEVICENOTRECOGNIZED:
                    description = LockedStringList.ResolveString(5, 1599335384, 7L);
                    break;
                case CustomException.ErrorCodes.ERR_INITCOMMUNICATIONERROR:
                    description = ApiHelpers.DecodeString(903870351, 1, 27);
                    break;
                case CustomException.ErrorCodes.WNG_UNSUPPORTEDFUNCTION:
                    description = DeepSeaObfuscator.ObfuscationAttribute.DecodeString(1532033825, 2L, 4, null);
                    break;
            }
            return description;
        }
    }
}
