/*
 * Static helpers for device result codes and for converting dates between the Gregorian and
 * Persian (Shamsi) calendars. When a failure is caught inside a conversion's try block, the method
 * returns an empty string instead of throwing, so callers must check for an empty result.
 */
using System;
using System.Linq;

namespace SBXPCFCCOVDll
{
    public static class Util
    {
        #region Error Print Method 
        /// <summary>
        /// Maps device result codes 0 to 8 to Persian messages; any other code is reported as an
        /// unknown error.
        /// </summary>
        public static string
        ErrorPrint(int aErrorCode)
        {
            switch (aErrorCode)
            {
                case 0: //OK
                    return "عملیات با موفقیت انجام شد";

                case 1: // invalid port number
                    return "شماره پورت درست نیست";

                case 2: // unable to write data
                    return "ثبت اطلاعات با خطا مواجه شد";

                case 3: // unable to read data
                    return "خواندن اطلاعات با خطا مواجه شد";

                case 4: // invalid parameter
                    return "پارامترهای ارسال شده به دستگاه معتبر نمی باشد";
                case 5: // operation failed
                    return "عملیات انجام نشد";
                case 6: // End Of Data Error -> No More Record
                    return "خطای پایان اطلاعات ثبت وقایع";
                case 7: // Device Memory Overflow
                    return "خطا در حافظه دستگاه. ممکن است حافظه دستگاه پر شده باشد";
                case 8: // Time Synch, Other Device Connected
                    return "خطا در ارتباط هم زمان.دستگاه با سرور دیگری در ارتباط است";
                default:
                    return "خطای ناشناخته رخ داده است";

            }
        }
        #endregion

        /// <summary>
        /// Formats as year/month/day with two-digit month and day and an unpadded year, or as
        /// day/month/year when reverse is true; for example, 20 March 2024 gives 1403/01/01, or
        /// 01/01/1403 when reversed.
        /// </summary>
        public static string ConvertGregorian2Shamsi(DateTime? GregorianDateValue, bool reverse = false)
        {
            if (GregorianDateValue == null)
                return "";
            try
            {
                DateTime tmpdt = GregorianDateValue.Value;
                System.Globalization.PersianCalendar pc = new
               System.Globalization.PersianCalendar();
                if (!reverse)
                    return pc.GetYear(tmpdt).ToString() + "/" +
                     pc.GetMonth(tmpdt).ToString("00") + "/" +
                     pc.GetDayOfMonth(tmpdt).ToString("00");
                else
                    return pc.GetDayOfMonth(tmpdt).ToString("00") + "/" +
                       pc.GetMonth(tmpdt).ToString("00") + "/" + pc.GetYear(tmpdt);

            }
            catch
            {
                // Any calendar error ends here and becomes an empty string, such as a date earlier
                // than the earliest date PersianCalendar supports.
                return "";
            }
        }

        public static string ConvertShamsi2Gregorian(string ShamsiDateValue)
        {

            // Slashes are removed only for this test, so input such as "//" or blank text is
            // treated as empty.
            if (string.IsNullOrEmpty(ShamsiDateValue.Replace("/", "").Trim()))
                return "";
            try
            {
                System.Globalization.PersianCalendar pc = new
                System.Globalization.PersianCalendar();
                // Dashes become slashes, so 1403-01-01 and 1403/01/01 parse the same way.
                if (ShamsiDateValue.Contains('-'))
                {
                    ShamsiDateValue = ShamsiDateValue.Replace('-', '/');
                }
                // The parts are read as year, month and day. Fewer than three parts, or a part
                // that is not a number, throws and ends in the catch; any parts after the third
                // are ignored.
                var dtPart = ShamsiDateValue.Split('/');
                // The time is set to midnight. PersianCalendar rejects impossible days, such as
                // day 31 in month 7 or later, and that error also ends in the catch.
                var dt = pc.ToDateTime(int.Parse(dtPart[0]), int.Parse(dtPart[1]), int.Parse(dtPart[2]), 0, 0, 0, 0);
                // The sortable "s" format turns 1403/01/01 into 2024-03-20T00:00:00.
                return dt.ToString("s");
            }
            catch
            {
                return "";
            }

        }
    }


}
