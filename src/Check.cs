using System;
using System.Linq;
using System.Globalization;

namespace Scales
{
    class Check
    {
        /// <summary>
        /// передача полученных из порта строк в out_data. Проверка на достоверность и корректность этих данных.
        /// </summary>
        /// <param name="status_str">статус</param>
        /// <param name="weight_str">значение</param>
        /// <param name="unit_str">единица измерения</param>
        /// <param name="data">структура данных</param>
        /// <returns>true - проверенные данные передаются, false - проверенные данные не передаются</returns>
        public bool Check_All(string status_str, string weight_str, string unit_str, out DATA.out_data data)
        {
            bool data_ok = false;
            data.unit = DATA.Unit.Unknown;
            data.status = DATA.Status.Unknown;
            data.weight = 0;
            // An exception in one check leaves the later fields at their defaults and the data
            // counts as bad.
            try
            {
                data.unit = Unit_Check(unit_str);
                data.status = Status_Check(status_str);
                data.weight = Weight_Check(weight_str);
            }
            catch (Exception)
			{
				return false;
			}
            // Otherwise data counts as bad only when unit, status and weight are all unset; any
            // single match is enough to return true.
            if (data.unit == DATA.Unit.Unknown && data.status == DATA.Status.Unknown && data.weight == 0)
                data_ok = false;
            
                    else data_ok = true;

            return data_ok;
        }

        /// <summary>
        /// проверка статуса единиц измерения
        /// </summary>
        /// <param name="unit"> строка с единицами измерения</param>
        /// <returns>единица измерения</returns>
        private DATA.Unit Unit_Check(string unit)
        {
            string[][] str = { new string[]{"oz", "OZ", "Oz", "oZ", "O", "o"},
                               new string[]{"ft", "FT", "Ft", "f", "F"},
                               new string[]{"g", "G", "GR", "Gr", "gr"},
                               new string[]{"KG", "Kg", "kg", "k" } };

            DATA.Unit unit_out = DATA.Unit.Unknown;
            byte j = 0;

            try
            {
                // Groups are scanned in order oz, ft, g, kg and the last match wins, so "kg" also
                // matching "g" still yields Kg because the kg group comes last.
                foreach (string[] cur in str)
                {
                    foreach (string i in cur)
                    {

                        // Single letters like "o", "f" and "k" match anywhere in the 6-character
                        // slice, so stray text can set a unit.
                        if (unit.Contains(i))
                        {
                            switch (j)
                            {
                                case 3:
                                    unit_out = DATA.Unit.Kg;
                                    break;
                                case 2:
                                    unit_out = DATA.Unit.g;
                                    break;
                                case 1:
                                    unit_out = DATA.Unit.ft;
                                    break;
                                case 0:
                                    unit_out = DATA.Unit.oz;
                                    break;
                                default:
                                    unit_out = DATA.Unit.Unknown;
                                    break;
                            }
                            break;
                        }
                    }//foreach 
                    // j tracks the group index and maps it to a unit in the switch above.
                    j++;
                }//foreach
            }
            catch (Exception MyEx)
            {
                throw new Exception("Unit_Check: " + MyEx.Message, MyEx);
            }
            return unit_out;
        }

        /// <summary>
        /// проверка статуса
        /// </summary>
        /// <param name="status">строка со статусами</param>
        /// <returns>Статус</returns>
        private DATA.Status Status_Check(string status)
        {
            string[][] str = { new string[]{"S", "s", "ST", "st"},
                               new string[]{"U", "u", "US", "us"},
                               new string[]{ "O", "o", "OL", "ol"} };

            DATA.Status status_out = DATA.Status.Unknown;
            byte j = 0;
            try
            {
                // Later groups override earlier ones, so "OL" matching both "o" and "O" gives
                // Over, and a "US" slice gives Un despite containing "S".
                foreach (string[] cur in str)
                {
                    foreach (string i in cur)
                    {
                        if (status.Contains(i))
                        {
                            switch (j)
                            {
                                case 0:
                                    status_out = DATA.Status.St;
                                    break;
                                case 1:
                                    status_out = DATA.Status.Un;
                                    break;
                                case 2:
                                    status_out = DATA.Status.Over;
                                    break;
                                default:
                                    status_out = DATA.Status.Unknown;
                                    break;
                            }
                            break;
                        }
                    }//foreach
                    j++;
                }//foreach
            }
            catch (Exception MyEx)
            {
                throw new Exception("Status_Check: " + MyEx.Message, MyEx);
            }

            return status_out;
        }

        /// <summary>
        /// проверка значения
        /// </summary>
        /// <param name="weight">строка содержащая значение</param>
        /// <returns>значения в типе float</returns>
        private float Weight_Check(string weight)
        {
            string allowed = "0123456789-+.,";
            string number = "";

            try
            {
                // Keeps only digits, signs and separators; "-  12.5" becomes "-12.5".
                foreach (char e in weight)
                {
                    if (allowed.Contains(e))
                        number = number + e;
                }

                // Commas are turned into dots, which Convert.ToSingle reads as the decimal separator
                // of the invariant culture whatever the current culture; an empty result becomes "0".
                if (number.Length > 0)
                    number = number.Replace(',', '.');
                else
                    number = "0";
            }
            catch (Exception MyEx)
            {
                throw new Exception("Weight_Check: " + MyEx.Message, MyEx);
            }
            // A string such as "1,2,3" or "--" makes this throw a FormatException, on which
            // Check_All returns false.
            return Convert.ToSingle(number, CultureInfo.InvariantCulture);
        }
    }
}
