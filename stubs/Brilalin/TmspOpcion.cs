// Working replacement of the maker's framework (BrilalinComun), which cannot be had: only the
// members that BradeMex calls, written from their callers.
using System;

namespace BrilalinComun
{
    /// <summary>
    /// Reads text as a value; empty or unreadable text gives 0 or false.
    /// </summary>
    public static class TmspOpcion
    {
        public static Decimal OpcStrToDecimal(String AValor)
        {
            Decimal lnResultado;
            Decimal.TryParse(AValor, out lnResultado);
            return lnResultado;
        }

        public static Int32 OpcStrToInt(String AValor)
        {
            Int32 lnResultado;
            Int32.TryParse(AValor, out lnResultado);
            return lnResultado;
        }

        /// <summary>
        /// "S", "1" and "true", in any case, are true.
        /// </summary>
        public static Boolean OpcStrToBool(String AValor)
        {
            String lValor = (AValor ?? String.Empty).Trim().ToUpperInvariant();
            return lValor == "S" || lValor == "1" || lValor == "TRUE";
        }
    }

    public static class TmspNumFuncs
    {
        /// <summary>
        /// Change of AValor against ABase in percent; 0 where ABase is 0.
        /// </summary>
        public static Decimal GetPorcentaje(Decimal AValor, Decimal ABase)
        {
            if (ABase == Decimal.Zero)
                return Decimal.Zero;
            return (AValor - ABase) * 100 / ABase;
        }
    }

    public static class TmspPeriodoDeFechas
    {
        /// <summary>
        /// The same day a year earlier.
        /// </summary>
        public static DateTime GetFechaAnterior(DateTime AFecha)
        {
            return AFecha.AddYears(-1);
        }

        /// <summary>
        /// Monday to Sunday of the week of the date in AFechaIni.
        /// </summary>
        public static void GetFechasSemanaActual(ref DateTime AFechaIni, ref DateTime AFechaFin)
        {
            AFechaIni = AFechaIni.Date.AddDays(-(((Int32)AFechaIni.DayOfWeek + 6) % 7));
            AFechaFin = AFechaIni.AddDays(6);
        }

        /// <summary>
        /// First to last day of the month of the date in AFechaIni.
        /// </summary>
        public static void GetFechasMesActual(ref DateTime AFechaIni, ref DateTime AFechaFin)
        {
            AFechaIni = new DateTime(AFechaIni.Year, AFechaIni.Month, 1);
            AFechaFin = AFechaIni.AddMonths(1).AddDays(-1);
        }

        /// <summary>
        /// 1 January to 31 December of the year of the date in AFechaIni.
        /// </summary>
        public static void GetFechasAnioActual(ref DateTime AFechaIni, ref DateTime AFechaFin)
        {
            AFechaIni = new DateTime(AFechaIni.Year, 1, 1);
            AFechaFin = new DateTime(AFechaIni.Year, 12, 31);
        }
    }
}
