// Stand-in for the eSellerate billing and licence service behind the suite's wrappers
// eSellerateWebHelper and eSellerateException: no purchase is ever paid here (Purchase answers
// the empty key, or what the caller's own process set in PurchaseResult) and no serial is ever
// valid (ValidateSerialNumber always refuses).
using System;

namespace Galvilix.BMU
{
    public static class eSellerateWebHelper
    {
        /// <summary>What the next Purchase answers: a key, or an exception it throws; "" = unpaid.</summary>
        public static object PurchaseResult = string.Empty;

        public static string Purchase(string publisherId, string eSellerId, string previewId, string errorUrl, string openingTitle,
            string openingText, string trackingId, string affiliateId, string couponId, string activationId)
        {
            object result = PurchaseResult;
            PurchaseResult = string.Empty;
            if (result is Exception)
            {
                throw (Exception)result;
            }
            return (string)result ?? string.Empty;
        }

        public static bool ValidateSerialNumber(string serial, string name, string extra, string pubKey)
        {
            return false;
        }
    }

    public class eSellerateException : Exception
    {
        public eSellerateException(string message) : base(message)
        {
        }
    }
}
