/*
 * Keeps an error as a code and a message, built directly, from a server failure DTO, or by
 * factories for timeout and test errors, and joins both into one display string.
 */
using Sytebex.ClientSdk.Web.DTO.Response.Common;

namespace Sytebex.ClientSdk.API.DataTypes 
{
	public class Error 
    {
        private readonly string errorCode;
        private readonly string message;

        public Error(string errorCode, string message) 
        {
            this.errorCode = errorCode;
            this.message = message;
        }

        /// <summary>
        /// If reading failureDto or failureData throws, for example because either is null, the
        /// bare catch falls back to the unreadable_error code with an empty message.
        /// </summary>
        public Error(FailureDto failureDto) 
        {
            try 
            {
                errorCode = failureDto.failureType;
                message = failureDto.failureData.type + ": " + failureDto.failureData.message;
            }
            catch
            {
                errorCode   = ErrorCodes.unreadable_error;
                message     = "";
            }
        }

		public static Error Timeout() 
        {
            return new Error(ErrorCodes.client_timeout, string.Empty);
        }

        public static Error FakeError() 
        {
            return new Error("fake_error", "A fake error.");
        }

		public string ErrorCode 
		{
			get { return errorCode; }
		}

		public string Message 
		{
			get { return message; }
		}

		/// <summary>
		/// Nulls are skipped, so a null code gives ": message", while an empty message such as
		/// Timeout's still adds a trailing ": ".
		/// </summary>
		public string GetErrorMessage() 
		{
			string s = "";

			if (errorCode != null) 
			{
				s += errorCode;
			}

			if (message != null) 
			{
				s += ": " + message;
			}

			return s;
		}
	}
}
