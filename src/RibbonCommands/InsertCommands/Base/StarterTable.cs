/*
 * Abstract base for insert commands that build starter tables. It supplies helpers for general
 * cell types and a set of named number-format styles. AddStyles registers a Default style first.
 * It then adds one style per starter kind through AddStyle, which passes the name of Default as
 * the second argument and sets that style's own number format.
 */
using System.Globalization;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;

namespace ReviewSheet.RibbonCommands.InsertCommands.Base
{
    internal abstract class StarterTable : RibbonCommand
    {
        private static GeneralCellType CellType()
        {
            {
                return new GeneralCellType();
            }
        }

        /// <summary>
        /// With decimals = 3, a new NumberFormatInfo gets NumberDecimalDigits 3, while its other
        /// fields keep their culture-independent defaults.
        /// </summary>
        private static GeneralCellType CellType(int decimals)
        {
            {
                return new GeneralCellType
                {
                    NumberFormat = new NumberFormatInfo {NumberDecimalDigits = decimals}
                };
            }
        }

        /// <summary>
        /// Only FullDateTimePattern is set, and the other patterns of the new DateTimeFormatInfo
        /// keep their culture-independent defaults.
        /// </summary>
        private static GeneralCellType CellType(string format)
        {
            {
                return new GeneralCellType
                {
                    DateTimeFormat = new DateTimeFormatInfo {FullDateTimePattern = format}
                };
            }
        }
        
        /// <summary>
        /// Style names are the names of the enum values, produced through string.Format. When Add
        /// returns null, the number format is left unset and nothing else happens.
        /// </summary>
        private static void AddStyle(GrapeCity.Spreadsheet.IWorkbook wb, StarterStyles starterStyle, string format)
        {
            {
                var style = wb.Styles.Add(string.Format("{0}", starterStyle),
                    string.Format("{0}", StarterStyles.Default));
                if (style == null)
                {
                    return;
                }

                style.NumberFormat = format;
            }
        }

        protected static void AddStyles(GrapeCity.Spreadsheet.IWorkbook wb)
        {
            {
                {
                    // Default is added first, with null as its second argument, before the styles
                    // below pass its name.
                    wb.Styles.Add(string.Format("{0}", StarterStyles.Default), null);
                }
                {
                    // Format codes use spreadsheet syntax: 0.000 shows 1.23456 as 1.235, and 0
                    // rounds to whole numbers.
                    AddStyle(wb, StarterStyles.RetentionTime, "0.000");
                }
                {
                    AddStyle(wb, StarterStyles.DateTime, "yyyy-MM-dd HH:mm:ss");
                }
                {
                    AddStyle(wb, StarterStyles.Concentration, "0.0000");
                }
                {
                    AddStyle(wb, StarterStyles.Accuracy, "0.0");
                }
                {
                    AddStyle(wb, StarterStyles.Response, "0");
                }
                {
                    AddStyle(wb, StarterStyles.R2, "0.00000");
                }
                {
                    AddStyle(wb, StarterStyles.QualifierRatio, "0");
                }
            }
        }
    }
}
