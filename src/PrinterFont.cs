using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security;
using System.Text;
using Windows.Storage.Streams;

namespace Custom.RenraNia
{
    /// <summary>
    /// Представляет параметры шрифта устройства печати.
    /// </summary>
    public class PrinterFont
    {
        /// <summary>
        /// Представляет варианты коэффициента увеличения ширины или высоты символа. Значением по умолчанию является FONT_SIZE_X1, задающий коэффициент увеличения равным 1. В этом случае размер символа для устройства печати модели 1755Е составит 16х24, а для остальных устройств – 12х24.
        /// </summary>
        public enum FontSize
        {
            /// <summary>
            /// Задает коэффициент увеличения = 1. 
            /// </summary>
            FONT_SIZE_X1 = 0,
            /// <summary>
            /// Задает коэффициент увеличения = 2. Размер символа увеличивается вдвое по ширине или высоте соответственно.
            /// </summary>
            FONT_SIZE_X2,
            /// <summary>
            /// Задает коэффициент увеличения = 3. Размер символа увеличивается в три раза по ширине или высоте соответственно.
            /// </summary>
            FONT_SIZE_X3,
            /// <summary>
            /// Задает коэффициент увеличения = 4. Размер символа увеличивается в четыре раза по ширине или высоте соответственно.
            /// </summary>
            FONT_SIZE_X4,
            /// <summary>
            /// Задает коэффициент увеличения = 5. Размер символа увеличивается в пять раз по ширине или высоте соответственно.
            /// </summary>
            FONT_SIZE_X5,
            /// <summary>
            /// Задает коэффициент увеличения = 6. Размер символа увеличивается в шесть раз по ширине или высоте соответственно.
            /// </summary>
            FONT_SIZE_X6,
            /// <summary>
            /// Задает коэффициент увеличения = 7. Размер символа увеличивается в семь раз по ширине или высоте соответственно.
            /// </summary>
            FONT_SIZE_X7,
            /// <summary>
            /// Задает коэффициент увеличения = 8. Размер символа увеличивается в восемь раз по ширине или высоте соответственно.
            /// </summary>
            FONT_SIZE_X8
        };

        /// <summary>
        /// Представляет идентификаторы шрифтов. Значение по умолчанию FONT_type_a.
        /// </summary>
        public enum FontType
        {
            /// <summary>
            /// Задает стандартный набор символов. Размер символов матрицы 12х24, минимальный шаг 1/180 дюйма в горизонтальном направлении, 1/ 120 дюйма в вертикальном. 
            /// </summary>
            FONT_TYPE_A,
            /// <summary>
            /// Задает компактный набор символов. Размер символов матрицы 8х16, минимальный шаг 1/250 дюйма в горизонтальном направлении, 1/ 180 дюйма в вертикальном.
            /// </summary>
            FONT_TYPE_B
        };

        /// <summary>
        /// Представляет набор символов шрифта принтера. Значением по умолчанию является FONT_CS_DEFAULT. 
        /// </summary>
        public enum FontIntCharset
        {
            /// <summary>
            /// Набор для американского английского.
            /// </summary>
            FONT_CS_DEFAULT = 0,
            /// <summary>
            /// Набор для русского языка (кодировка CP866).
            /// </summary>
            FONT_CS_RUSSIAN = 1,
            /// <summary>
            /// Набор для турецкого.
            /// </summary>
            FONT_CS_TURKISH,
            /// <summary>
            /// Набор для языков Восточной Европы.
            /// </summary>
            FONT_CS_EASTEEUROPE,
            /// <summary>
            /// Набор для иврит.
            /// </summary>
            FONT_CS_ISRAELI,
            /// <summary>
            /// Набор для греческого.
            /// </summary>
            FONT_CS_GREEK
        };

        /// <summary>
        /// Представляет варианты расположения строки относительно левого и правого полей при печати. Значением по умолчанию является FONT_JUSTIFICATION_LEFT.
        /// </summary>
        public enum FontJustification
        {
            /// <summary>
            /// Выравнивание слева.
            /// </summary>
            FONT_JUSTIFICATION_LEFT = 0,
            /// <summary>
            /// Выравнивание по центру.
            /// </summary>
            FONT_JUSTIFICATION_CENTER,
            /// <summary>
            /// Выравнивание справа.
            /// </summary>
            FONT_JUSTIFICATION_RIGHT
        };


        /// <summary>
        /// Widths, heights and enum fields are only written through the validating setters,
        /// including in the constructor, so they stay in range.
        /// </summary>
        private bool _isEmphasized;
        private bool _isItalic;
        private bool _isUnderlined;
        private PrinterFont.FontSize _charWidth;
        private PrinterFont.FontSize _charHeight;
        private PrinterFont.FontJustification _justification;
        private PrinterFont.FontType _charFontType;
        private PrinterFont.FontIntCharset _charFontIntCharset;
        private Encoding _charFontEncCharset;
        
        /// <summary>
        /// Создает класс настроек шрифта PrinterFont с настройками по умолчанию.
        /// </summary>
        public PrinterFont()
        {
            // InternationalCharSet is set before EncodingCharSet on purpose. Setting the charset
            // clears the encoding, so the reverse order would throw away an encoding assigned
            // before it.
            this.CharWidth = PrinterFont.FontSize.FONT_SIZE_X1;
            this.CharHeight = PrinterFont.FontSize.FONT_SIZE_X1;
            this.Justification = PrinterFont.FontJustification.FONT_JUSTIFICATION_LEFT;
            this.CharFontType = PrinterFont.FontType.FONT_TYPE_A;
            this.InternationalCharSet = PrinterFont.FontIntCharset.FONT_CS_DEFAULT;
            this.EncodingCharSet = null;
            this.Italic = false;
            this.Emphasized = false;
            this.Underline = false;
        }

        /// <summary>
        /// Устанавливает или получает коэффициент увеличения ширины символа.
        /// </summary>
        public PrinterFont.FontSize CharWidth
        {
            get
            {
                return _charWidth;
            }
            set
            {
                // An enum accepts any cast integer, so a value such as (FontSize)9 gets this far.
                // It throws here instead of being stored.
                if (value < PrinterFont.FontSize.FONT_SIZE_X1 || value > PrinterFont.FontSize.FONT_SIZE_X8)
                {
                    throw new CustomException(CustomException.ErrorCodes.ERR_WRONGPARAMETERVALUE);
                }
                _charWidth = value;
            }
        }

        /// <summary>
        /// Устанавливает или получает коэффициент увеличения высоты символа.
        /// </summary>
        public PrinterFont.FontSize CharHeight
        {
            get
            {
                return _charHeight;
            }
            set
            {
                // This is the same 0..7 range check as CharWidth, so both factors stay within
                // x1..x8.
                if (value < PrinterFont.FontSize.FONT_SIZE_X1 || value > PrinterFont.FontSize.FONT_SIZE_X8)
                {
                    throw new CustomException(CustomException.ErrorCodes.ERR_WRONGPARAMETERVALUE);
                }
                _charHeight = value;
            }
        }

        /// <summary>
        /// Включает или отключает печать выделенным шрифтом.
        /// </summary>
        public bool Emphasized
        {
            get
            {
                return _isEmphasized;
            }
            set
            {
                _isEmphasized = value;
            }
        }

        /// <summary>
        /// Включает или отключает печать курсивом.
        /// </summary>
        public bool Italic
        {
            get
            {
                return _isItalic;
            }
            set
            {
                _isItalic = value;
            }
        }

        /// <summary>
        /// Включает или отключает печать подчеркнутым шрифтом.
        /// </summary>
        public bool Underline
        {
            get
            {
                return _isUnderlined;
            }
            set
            {
                _isUnderlined = value;
            }
        }

        /// <summary>
        /// Устанавливает или получает вариант расположения строки относительно левого и правого полей при печати. 
        /// </summary>
        public PrinterFont.FontJustification Justification
        {
            get
            {
                return _justification;
            }
            set
            {
                // This rejects cast integers outside LEFT..RIGHT, for example
                // (FontJustification)3.
                if (value < PrinterFont.FontJustification.FONT_JUSTIFICATION_LEFT || value > PrinterFont.FontJustification.FONT_JUSTIFICATION_RIGHT)
                {
                    throw new CustomException(CustomException.ErrorCodes.ERR_WRONGPARAMETERVALUE);
                }
                _justification = value;
            }
        }

        /// <summary>
        /// Устанавливает или получает тип шрифта.
        /// </summary>
        public PrinterFont.FontType CharFontType
        {
            get
            {
                return _charFontType;
            }
            set
            {
                // Only FONT_TYPE_A and FONT_TYPE_B pass. Any other cast integer throws.
                if (value < PrinterFont.FontType.FONT_TYPE_A || value > PrinterFont.FontType.FONT_TYPE_B)
                {
                    throw new CustomException(CustomException.ErrorCodes.ERR_WRONGPARAMETERVALUE);
                }
                this._charFontType = value;
            }
        }

        /// <summary>
        /// Устанавливает или получает набор символов текущей кодовой страницы принтера. Если свойство не установлено производится попытка
        /// определить ее по заранее установленной кодировке.
        /// </summary>
        public PrinterFont.FontIntCharset InternationalCharSet
        {
            get
            {
                // -1 marks an undefined charset. The getter throws instead of handing that value
                // back. The setter's range starts at the lowest member, 0, so it can never store
                // -1.
                if (_charFontIntCharset == (PrinterFont.FontIntCharset)(-1))
                {
                    throw new CustomException(CustomException.ErrorCodes.ERR_WRONGPARAMETERVALUE, Constants.ERR_MSG_NATIONALCHARSETUNDEFINED);
                }
                return this._charFontIntCharset;
            }
            set
            {
                // The bounds are read from the enum on every call, so a new member with a higher
                // value is accepted without changing this code. This is only a range test, so a
                // gap in the values would still pass.
                PrinterFont.FontIntCharset max = Enumerable.Max(Enumerable.Cast<PrinterFont.FontIntCharset>(typeof(PrinterFont.FontIntCharset).GetEnumValues()));
                PrinterFont.FontIntCharset min = Enumerable.Min(Enumerable.Cast<PrinterFont.FontIntCharset>(typeof(PrinterFont.FontIntCharset).GetEnumValues()));
                if (value < min || value > max)
                {
                    throw new CustomException(CustomException.ErrorCodes.ERR_WRONGPARAMETERVALUE);
                }
                this._charFontIntCharset = value;
                // Choosing a charset always discards any encoding set earlier. Assign
                // EncodingCharSet afterwards if both are wanted.
                this._charFontEncCharset = null;
            }
        }

        /// <summary>
        /// There is no check here. Null is allowed and is what the constructor leaves.
        /// </summary>
        public Encoding EncodingCharSet
        {
            get
            {
                return _charFontEncCharset;
            }
            set
            {
                this._charFontEncCharset = value;
            }
        }
    }
}
