/*
 * Hides the middle of a phone number behind asterisks; null or empty input yields an empty string.
 */
using System.Text;

namespace Dalsalix.Blocks.Business.Signature.Services.Utilities
{
    public static class PhoneNumberMasker
    {
        public static string MaskPhoneNumber(string phone)
        {
            StringBuilder maskedPhone = new StringBuilder();

            if (string.IsNullOrEmpty(phone))
            {
                return string.Empty;
            }

            for (int i = 0; i < phone.Length; i++)
            {
                // Indices above Length - 3 are the last two, so "0123456789" becomes "0123****89".
                // Input of six or fewer characters comes back unmasked.
                if (i < 4 || i > phone.Length - 3)
                {
                    maskedPhone.Append(phone[i]);
                }
                else
                {
                    maskedPhone.Append('*');
                }
            }
            return maskedPhone.ToString();
        }
    }
}
