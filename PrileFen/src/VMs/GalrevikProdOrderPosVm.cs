/*
 * Describes one position of a production order: order, article, customer, species, quality,
 * structures, dimensions in millimetres, quantity and a planned time window, plus its run-time
 * values in PosValues. The planned times reach JSON only through fixed-format string twins,
 * because the DateTime properties are excluded. The GUI texts and Area are also excluded, because
 * they are derived on each read from the stored fields.
 */
using Newtonsoft.Json;
using System;
using System.Globalization;

namespace PrileFen.VMs
{
    public class GalrevikProdOrderPosVm
    {
        private int _intPosId = 0;
        public int PosId
        {
            get { return _intPosId; }
            set
            {
                _intPosId = value;
            }
        }

        private int _intPosNo = 0;
        public int PosNo
        {
            get { return _intPosNo; }
            set
            {
                _intPosNo = value;
            }
        }

        private string _strOrderNo = "";
        public string OrderNo
        {
            get { return _strOrderNo; }
            set
            {
                _strOrderNo = value;
            }
        }

        private int _intTimberSpecieId = 0;
        public int TimberSpecieId
        {
            get { return _intTimberSpecieId; }
            set
            {
                _intTimberSpecieId = value;
            }
        }

        private string _strArticleNo = "";
        public string ArticleNo
        {
            get { return _strArticleNo; }
            set
            {
                _strArticleNo = value;
            }
        }

        private string _strCustomer = "";
        public string Customer
        {
            get { return _strCustomer; }
            set
            {
                _strCustomer = value;
            }
        }

        private string _strSpecie = "";
        public string Specie
        {
            get { return _strSpecie; }
            set
            {
                _strSpecie = value;
            }
        }

        private bool _blnOrderIsDisabled = false;
        public bool OrderIsDisabled
        {
            get { return _blnOrderIsDisabled; }
            set
            {
                _blnOrderIsDisabled = value;
            }
        }

        private string _strQuality = "";
        public string Quality
        {
            get { return _strQuality; }
            set
            {
                _strQuality = value;
            }
        }

        private string _strJoinStructure = "";
        public string JoinStructure
        {
            get { return _strJoinStructure; }
            set
            {
                _strJoinStructure = value;
            }
        }

        private string _strVeneerStructure = "";
        public string VeneerStructure
        {
            get { return _strVeneerStructure; }
            set
            {
                _strVeneerStructure = value;
            }
        }

        private string _strDescription = "";
        public string Description
        {
            get { return _strDescription; }
            set
            {
                _strDescription = value;
            }
        }

        private decimal _decLengthMm;
        public decimal LengthMm
        {
            get { return _decLengthMm; }
            set
            {
                _decLengthMm = value;
            }
        }

        private decimal _decWidthMm;
        public decimal WidthMm
        {
            get { return _decWidthMm; }
            set
            {
                _decWidthMm = value;
            }
        }

        private decimal _decGalrevikQty;
        public decimal GalrevikQty
        {
            get { return _decGalrevikQty; }
            set
            {
                _decGalrevikQty = value;
            }
        }

        private decimal _decBundlesInLayer;
        public decimal BundlesInLayer
        {
            get { return _decBundlesInLayer; }
            set
            {
                _decBundlesInLayer = value;
            }
        }

        private decimal _decShrinkagePerJoinMm;
        public decimal ShrinkagePerJoinMm
        {
            get { return _decShrinkagePerJoinMm; }
            set
            {
                _decShrinkagePerJoinMm = value;
            }
        }

        /// <summary>
        /// Defaults to the local time at construction, so an object that never receives
        /// PlannedFromJson keeps that moment.
        /// </summary>
        private DateTime _datPlannedFrom = DateTime.Now;
        [JsonIgnore]
        public DateTime PlannedFrom
        {
            get { return _datPlannedFrom; }
            set
            {
                _datPlannedFrom = value;
            }
        }

        /// <summary>
        /// This is the serialized form of PlannedFrom: a four-digit year, two-digit month and day,
        /// a space, and a 24-hour time, always in the invariant culture so the text does not depend
        /// on the device's locale.
        /// </summary>
        public string PlannedFromJson
        {
            get { return PlannedFrom.ToString("yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture); }
            // ParseExact accepts only that exact pattern. Any other layout throws FormatException,
            // and null throws ArgumentNullException, so malformed JSON fails here instead of
            // yielding a default time. The parsed value carries no time zone.
            set { PlannedFrom = DateTime.ParseExact(value, "yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// Defaults to the local time at construction, like PlannedFrom.
        /// </summary>
        private DateTime _datPlannedTo = DateTime.Now;
        [JsonIgnore]
        public DateTime PlannedTo
        {
            get { return _datPlannedTo; }
            set
            {
                _datPlannedTo = value;
            }
        }

        /// <summary>
        /// The serialized twin of PlannedTo, using the same pattern and invariant culture as
        /// PlannedFromJson, so both ends of the window round-trip the same way.
        /// </summary>
        public string PlannedToJson
        {
            get { return PlannedTo.ToString("yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture ); }
            set { PlannedTo = DateTime.ParseExact(value, "yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// Display text of PlannedFrom, short date and time in the current culture.
        /// </summary>
        [JsonIgnore]
        public string PlannedFromGui
        {
            get { return PlannedFrom.ToString("g"); }
        }

        /// <summary>
        /// Display text of PlannedTo, short date and time in the current culture.
        /// </summary>
        [JsonIgnore]
        public string PlannedToGui
        {
            get { return PlannedTo.ToString("g"); }
        }

        /// <summary>
        /// Created with the object, so PosValues is non-null unless null is assigned or
        /// deserialized into it.
        /// </summary>
        private GalrevikProdOrderPosValuesVm _objPosValues = new GalrevikProdOrderPosValuesVm();
        public GalrevikProdOrderPosValuesVm PosValues
        {
            get { return _objPosValues; }
            set
            {
                _objPosValues = value;
            }
        }

        /// <summary>
        /// Gives the total area in square metres. Millimetres times millimetres are divided by one
        /// million, then scaled by the quantity.
        /// </summary>
        [JsonIgnore]
        public decimal Area
        {
            get
            {
                // Example: quantity 10, length 2000 and width 500 give 10 × 2000 × 500 =
                // 10,000,000, and dividing by 1,000,000 gives 10. The decimal arithmetic keeps
                // fractional results exact.
                return ((this.GalrevikQty * this.LengthMm) * this.WidthMm) / 1000000;
            }
        }
    }
}
