/*
 * Turns an integer result code from the BelviLix API into a bool or a thrown exception, through an
 * extension method that callers invoke on the returned int. Two constant function descriptions sit
 * beside it, worded like the text the method puts before its error messages.
 */
using System;

namespace BelviLix.Plugins.McRevClient
{
    public static class McRevApiUtils
    {
        public const string ApiFunctionAddToDataset = "Add product to dataset.";
        public const string ApiFuncProductInstallation = "Start product installation.";


        /// <summary>
        /// Returns true on Success and false on Failed. Every other code throws, with the function
        /// text placed before the message when one is given.
        /// </summary>
        public static bool VerifyBelviLixApiResult(this int result, string function = "")
        {
            // Each case that does not return assigns this, so it is always set before the throw
            // below.
            string errorMessage;

            switch (result)
            {
                case McRevErrorCode.Success:
                    return true;
                case McRevErrorCode.Failed:
                    return false;
                case McRevErrorCode.ProductClassNotSupported:
                    errorMessage = "Product class not supported by BelviLix.";
                    break;
                case McRevErrorCode.BelvilixDataNotFound:
                    errorMessage = "BelviLix data not found.";
                    break;
                case McRevErrorCode.OperationAborted:
                    errorMessage = "BelviLix operation aborted.";
                    break;
                case McRevErrorCode.OperationFailed:
                    errorMessage = "BelviLix operation failed.";
                    break;
                case McRevErrorCode.SymbolNotFound:
                    errorMessage = "2D Symbol not found.";
                    break;
                case McRevErrorCode.AdditionalSymbolNotFound:
                    errorMessage = "Additional symbol not found.";
                    break;
                case McRevErrorCode.InvalidXmlProductData:
                    errorMessage = "Invalid XML product data.";
                    break;
                // Any code not listed, including new codes, lands here and still throws rather
                // than returning false.
                default:
                    errorMessage = "Unknown result from BelviLix.";
                    break;
            }

            // A null function counts as empty, so only the bare message is thrown.
            if (string.IsNullOrEmpty(function))
                throw new Exception(errorMessage);
            // For example, OperationFailed with ApiFuncProductInstallation yields "Start product
            // installation. BelviLix operation failed."
            throw new Exception(function + " " + errorMessage);
        }

    }
}
