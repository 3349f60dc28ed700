/*
 * Checks that Util maps device error codes to their messages and converts dates between the
 * Gregorian and Shamsi calendars in both directions, including the empty result it gives for bad
 * input.
 */
using System;
using SBXPCFCCOVDll;
using Xunit;

namespace FaceTimeTraceWinService.Tests
{
    public class UtilTests
    {
        [Fact]
        public void ErrorPrintMapsErrorCodesToTheirMessages()
        {
            // Code 6 is the same value the terminal layer reports when no log records are left.
            Assert.Equal("خطای پایان اطلاعات ثبت وقایع", Util.ErrorPrint(6));
            Assert.Equal("خطا در ارتباط هم زمان.دستگاه با سرور دیگری در ارتباط است", Util.ErrorPrint(8));
            // A code with no message of its own gets the generic one.
            Assert.Equal("خطای ناشناخته رخ داده است", Util.ErrorPrint(99));
        }

        [Fact]
        public void DatesConvertBetweenGregorianAndShamsi()
        {
            Assert.Equal("1399/01/06", Util.ConvertGregorian2Shamsi(new DateTime(2020, 3, 25)));
            // Passing true reverses the output to day/month/year.
            Assert.Equal("06/01/1399", Util.ConvertGregorian2Shamsi(new DateTime(2020, 3, 25), true));
            Assert.Equal("2020-03-25T00:00:00", Util.ConvertShamsi2Gregorian("1399/01/06"));
            // Unpadded, dash-separated input converts to the same result as the padded form.
            Assert.Equal("2020-03-25T00:00:00", Util.ConvertShamsi2Gregorian("1399-1-6"));
        }

        [Fact]
        public void DateConversionsGiveEmptyForMissingOrInvalidInput()
        {
            Assert.Equal("", Util.ConvertGregorian2Shamsi(null));
            // Blank parts, a month of 13 and a missing day part all give the empty string instead
            // of an error.
            Assert.Equal("", Util.ConvertShamsi2Gregorian(" / / "));
            Assert.Equal("", Util.ConvertShamsi2Gregorian("1399/13/01"));
            Assert.Equal("", Util.ConvertShamsi2Gregorian("1399/01"));
        }
    }
}
