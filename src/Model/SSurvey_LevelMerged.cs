/*
 * Holds one row of survey-level data as a flat record that serves both as a SQLite table mapping,
 * through the SQLite attributes on NPK, and as a change-notifying object for data binding. Nearly
 * every public property wraps a private auto-property of the same name with a leading underscore.
 * Its setter stores a new value and raises PropertyChanged only when that value differs from the
 * stored one, so repeated assignments from loaders or bindings produce no events. Each
 * notification name is a hand-written string matching its property, passed through the single
 * OnPropertyChanged helper. No setter reads or writes any other property, so callers may set
 * members in any order.
 */
using SQLite;
using System;
using System.ComponentModel;

namespace QuaveVan.Model
{
    /// <summary>
    /// The class keeps no rules across its members: each setter touches only its own backing value
    /// and raises one event. Setting a flag never updates a related colour, visibility or answer
    /// property, so consumers that need such links must set both sides. A new instance holds CLR
    /// defaults throughout: 0, 0m, false, null and default(DateTime).
    /// </summary>
    public class SSurvey_LevelMerged : INotifyPropertyChanged
    {
        //******************Propperty Implentation Start**************\\

        [PrimaryKey, AutoIncrement]
        public int NPK
        {
            // The getter reads the private backing property directly, so reads never raise events;
            // only a write that changes the value does. With AutoIncrement, sqlite-net lets SQLite
            // assign this key on insert and then writes it back through this setter. Because a
            // fresh object holds 0, that write-back changes the value and raises "NPK".
            get => _NPK;
            set
            {
                // For int the guard is plain value equality. With NPK at 5, assigning 5 returns
                // without an event, while assigning 6 stores it and notifies. The same guard stops
                // a two-way binding from echoing its own assignment back forever, because the echo
                // finds the value already equal.
                if (_NPK != value)
                {
                    _NPK = value;
                    // This literal must match the property name exactly, because listeners
                    // identify the changed property only by this string. If a rename misses it, a
                    // bound view stays stale and no error is raised.
                    OnPropertyChanged("NPK");
                }
            }
        }
        /// <summary>
        /// The backing store is an auto-property, not a field, and with no modifier it is private.
        /// Only this class can read or write it, and a direct write here bypasses the change guard
        /// and the event.
        /// </summary>
        int _NPK { set; get; }

        /// <summary>
        /// OriginNPK follows the same guard pattern as NPK but carries no key attributes, so it is
        /// an ordinary int value. Any link between it and another row's NPK is kept by callers, not
        /// by this class.
        /// </summary>
        public int OriginNPK
        {
            get => _OriginNPK;
            set
            {
                if (_OriginNPK != value)
                {
                    _OriginNPK = value;
                    OnPropertyChanged("OriginNPK");
                }
            }
        }
        int _OriginNPK { set; get; }

        public int AuditNpk
        {
            get => _AuditNpk;
            set
            {
                if (_AuditNpk != value)
                {
                    // The value is stored before the event fires. A handler that reads AuditNpk
                    // inside its PropertyChanged callback therefore already sees the new value,
                    // not the old one.
                    _AuditNpk = value;
                    OnPropertyChanged("AuditNpk");
                }
            }
        }
        int _AuditNpk { set; get; }

        /// <summary>
        /// NLINK is a plain int with no range check. Negative numbers and 0 are stored and notified
        /// like any other change.
        /// </summary>
        public int NLINK
        {
            get => _NLINK;
            set
            {
                if (_NLINK != value)
                {
                    _NLINK = value;
                    OnPropertyChanged("NLINK");
                }
            }
        }
        int _NLINK { set; get; }

        /// <summary>
        /// For strings, != compares contents ordinally. A different string instance with the same
        /// characters raises nothing, while "Abc" and "abc" count as a change. null and "" also
        /// count as different, so switching between them raises "CDESC".
        /// </summary>
        public string CDESC
        {
            get => _CDESC;
            set
            {
                if (_CDESC != value)
                {
                    _CDESC = value;
                    OnPropertyChanged("CDESC");
                }
            }
        }
        string _CDESC { set; get; }

        /// <summary>
        /// The lower-case name is reproduced with the same casing in the event string. A listener
        /// comparing names case-sensitively would miss a notification spelled any other way.
        /// </summary>
        public string mdesc_long
        {
            get => _mdesc_long;
            set
            {
                if (_mdesc_long != value)
                {
                    _mdesc_long = value;
                    OnPropertyChanged("mdesc_long");
                }
            }
        }
        string _mdesc_long { set; get; }

        /// <summary>
        /// NMAND is a plain int with default 0. The class attaches no meaning to particular values,
        /// so checks on it live with callers.
        /// </summary>
        public int NMAND
        {
            get => _NMAND;
            set
            {
                if (_NMAND != value)
                {
                    _NMAND = value;
                    OnPropertyChanged("NMAND");
                }
            }
        }
        int _NMAND { set; get; }

        /// <summary>
        /// Nothing here ties Index to a position in any collection. It holds whatever int the
        /// caller assigns, including negatives, and is not adjusted when other objects are added or
        /// removed.
        /// </summary>
        public int Index
        {
            get => _Index;
            set
            {
                if (_Index != value)
                {
                    _Index = value;
                    OnPropertyChanged("Index");
                }
            }
        }
        int _Index { set; get; }

        /// <summary>
        /// For bool the guard means toggling false to true raises once, and assigning true again
        /// raises nothing.
        /// </summary>
        public bool lon
        {
            get => _lon;
            set
            {
                if (_lon != value)
                {
                    _lon = value;
                    OnPropertyChanged("lon");
                }
            }
        }
        bool _lon { set; get; }

        /// <summary>
        /// Decimal equality ignores scale. If NTYPE holds 1.0m, assigning 1.00m compares equal, so
        /// the setter returns early and keeps scale 1. Code that formats NTYPE therefore sees the
        /// scale of the first value written.
        /// </summary>
        public decimal NTYPE
        {
            get => _NTYPE;
            set
            {
                if (_NTYPE != value)
                {
                    _NTYPE = value;
                    OnPropertyChanged("NTYPE");
                }
            }
        }
        decimal _NTYPE { set; get; }

        /// <summary>
        /// This is the first of ten string slots, CMULTI1 through CMULTI10. The class has no array
        /// or indexer over them, so code that walks the slots must name each property. Nothing here
        /// links slot n to the same-numbered LMULTI, NMULTI, lmulti or cmulti color properties.
        /// </summary>
        public string CMULTI1
        {
            get => _CMULTI1;
            set
            {
                if (_CMULTI1 != value)
                {
                    // Assigning null clears the slot and raises "CMULTI1" only if the slot
                    // previously held a non-null string, including "".
                    _CMULTI1 = value;
                    OnPropertyChanged("CMULTI1");
                }
            }
        }
        string _CMULTI1 { set; get; }

        public string CMULTI2
        {
            get => _CMULTI2;
            set
            {
                if (_CMULTI2 != value)
                {
                    _CMULTI2 = value;
                    OnPropertyChanged("CMULTI2");
                }
            }
        }
        string _CMULTI2 { set; get; }

        public string CMULTI3
        {
            get => _CMULTI3;
            set
            {
                if (_CMULTI3 != value)
                {
                    _CMULTI3 = value;
                    OnPropertyChanged("CMULTI3");
                }
            }
        }
        string _CMULTI3 { set; get; }

        public string CMULTI4
        {
            get => _CMULTI4;
            set
            {
                if (_CMULTI4 != value)
                {
                    _CMULTI4 = value;
                    OnPropertyChanged("CMULTI4");
                }
            }
        }
        string _CMULTI4 { set; get; }

        public string CMULTI5
        {
            get => _CMULTI5;
            set
            {
                if (_CMULTI5 != value)
                {
                    _CMULTI5 = value;
                    OnPropertyChanged("CMULTI5");
                }
            }
        }
        string _CMULTI5 { set; get; }

        public string CMULTI6
        {
            get => _CMULTI6;
            set
            {
                if (_CMULTI6 != value)
                {
                    _CMULTI6 = value;
                    OnPropertyChanged("CMULTI6");
                }
            }
        }
        string _CMULTI6 { set; get; }

        public string CMULTI7
        {
            get => _CMULTI7;
            set
            {
                if (_CMULTI7 != value)
                {
                    _CMULTI7 = value;
                    OnPropertyChanged("CMULTI7");
                }
            }
        }
        string _CMULTI7 { set; get; }

        public string CMULTI8
        {
            get => _CMULTI8;
            set
            {
                if (_CMULTI8 != value)
                {
                    _CMULTI8 = value;
                    OnPropertyChanged("CMULTI8");
                }
            }
        }
        string _CMULTI8 { set; get; }

        public string CMULTI9
        {
            get => _CMULTI9;
            set
            {
                if (_CMULTI9 != value)
                {
                    _CMULTI9 = value;
                    OnPropertyChanged("CMULTI9");
                }
            }
        }
        string _CMULTI9 { set; get; }

        /// <summary>
        /// Every slot setter follows the same shape, each with its own event string. A copy-edited
        /// slot whose literal names a different number would notify listeners about the wrong slot.
        /// </summary>
        public string CMULTI10
        {
            get => _CMULTI10;
            set
            {
                if (_CMULTI10 != value)
                {
                    _CMULTI10 = value;
                    OnPropertyChanged("CMULTI10");
                }
            }
        }
        string _CMULTI10 { set; get; }

        /// <summary>
        /// This is the first of ten non-nullable bool slots. A new instance starts with all ten
        /// false, and that state cannot be told apart from slots explicitly set to false.
        /// </summary>
        public bool LMULTI1_ON
        {
            get => _LMULTI1_ON;
            set
            {
                if (_LMULTI1_ON != value)
                {
                    _LMULTI1_ON = value;
                    OnPropertyChanged("LMULTI1_ON");
                }
            }
        }
        bool _LMULTI1_ON { set; get; }

        public bool LMULTI2_ON
        {
            get => _LMULTI2_ON;
            set
            {
                if (_LMULTI2_ON != value)
                {
                    _LMULTI2_ON = value;
                    OnPropertyChanged("LMULTI2_ON");
                }
            }
        }
        bool _LMULTI2_ON { set; get; }

        public bool LMULTI3_ON
        {
            get => _LMULTI3_ON;
            set
            {
                if (_LMULTI3_ON != value)
                {
                    _LMULTI3_ON = value;
                    OnPropertyChanged("LMULTI3_ON");
                }
            }
        }
        bool _LMULTI3_ON { set; get; }

        public bool LMULTI4_ON
        {
            get => _LMULTI4_ON;
            set
            {
                if (_LMULTI4_ON != value)
                {
                    _LMULTI4_ON = value;
                    OnPropertyChanged("LMULTI4_ON");
                }
            }
        }
        bool _LMULTI4_ON { set; get; }

        public bool LMULTI5_ON
        {
            get => _LMULTI5_ON;
            set
            {
                if (_LMULTI5_ON != value)
                {
                    _LMULTI5_ON = value;
                    OnPropertyChanged("LMULTI5_ON");
                }
            }
        }
        bool _LMULTI5_ON { set; get; }

        public bool LMULTI6_ON
        {
            get => _LMULTI6_ON;
            set
            {
                if (_LMULTI6_ON != value)
                {
                    _LMULTI6_ON = value;
                    OnPropertyChanged("LMULTI6_ON");
                }
            }
        }
        bool _LMULTI6_ON { set; get; }

        public bool LMULTI7_ON
        {
            get => _LMULTI7_ON;
            set
            {
                if (_LMULTI7_ON != value)
                {
                    _LMULTI7_ON = value;
                    OnPropertyChanged("LMULTI7_ON");
                }
            }
        }
        bool _LMULTI7_ON { set; get; }

        public bool LMULTI8_ON
        {
            get => _LMULTI8_ON;
            set
            {
                if (_LMULTI8_ON != value)
                {
                    _LMULTI8_ON = value;
                    OnPropertyChanged("LMULTI8_ON");
                }
            }
        }
        bool _LMULTI8_ON { set; get; }

        public bool LMULTI9_ON
        {
            get => _LMULTI9_ON;
            set
            {
                if (_LMULTI9_ON != value)
                {
                    _LMULTI9_ON = value;
                    OnPropertyChanged("LMULTI9_ON");
                }
            }
        }
        bool _LMULTI9_ON { set; get; }

        public bool LMULTI10_ON
        {
            get => _LMULTI10_ON;
            set
            {
                if (_LMULTI10_ON != value)
                {
                    _LMULTI10_ON = value;
                    OnPropertyChanged("LMULTI10_ON");
                }
            }
        }
        bool _LMULTI10_ON { set; get; }

        /// <summary>
        /// This is the first of ten decimal slots, each starting at 0m. Because 0m == 0.00m,
        /// assigning 0.00m to a new instance raises nothing and leaves the stored value as 0m.
        /// </summary>
        public decimal NMULTI1
        {
            get => _NMULTI1;
            set
            {
                if (_NMULTI1 != value)
                {
                    _NMULTI1 = value;
                    OnPropertyChanged("NMULTI1");
                }
            }
        }
        decimal _NMULTI1 { set; get; }

        public decimal NMULTI2
        {
            get => _NMULTI2;
            set
            {
                if (_NMULTI2 != value)
                {
                    _NMULTI2 = value;
                    OnPropertyChanged("NMULTI2");
                }
            }
        }
        decimal _NMULTI2 { set; get; }

        public decimal NMULTI3
        {
            get => _NMULTI3;
            set
            {
                if (_NMULTI3 != value)
                {
                    _NMULTI3 = value;
                    OnPropertyChanged("NMULTI3");
                }
            }
        }
        decimal _NMULTI3 { set; get; }

        public decimal NMULTI4
        {
            get => _NMULTI4;
            set
            {
                if (_NMULTI4 != value)
                {
                    _NMULTI4 = value;
                    OnPropertyChanged("NMULTI4");
                }
            }
        }
        decimal _NMULTI4 { set; get; }

        public decimal NMULTI5
        {
            get => _NMULTI5;
            set
            {
                if (_NMULTI5 != value)
                {
                    _NMULTI5 = value;
                    OnPropertyChanged("NMULTI5");
                }
            }
        }
        decimal _NMULTI5 { set; get; }

        public decimal NMULTI6
        {
            get => _NMULTI6;
            set
            {
                if (_NMULTI6 != value)
                {
                    _NMULTI6 = value;
                    OnPropertyChanged("NMULTI6");
                }
            }
        }
        decimal _NMULTI6 { set; get; }

        public decimal NMULTI7
        {
            get => _NMULTI7;
            set
            {
                if (_NMULTI7 != value)
                {
                    _NMULTI7 = value;
                    OnPropertyChanged("NMULTI7");
                }
            }
        }
        decimal _NMULTI7 { set; get; }

        public decimal NMULTI8
        {
            get => _NMULTI8;
            set
            {
                if (_NMULTI8 != value)
                {
                    _NMULTI8 = value;
                    OnPropertyChanged("NMULTI8");
                }
            }
        }
        decimal _NMULTI8 { set; get; }

        public decimal NMULTI9
        {
            get => _NMULTI9;
            set
            {
                if (_NMULTI9 != value)
                {
                    _NMULTI9 = value;
                    OnPropertyChanged("NMULTI9");
                }
            }
        }
        decimal _NMULTI9 { set; get; }

        public decimal NMULTI10
        {
            get => _NMULTI10;
            set
            {
                if (_NMULTI10 != value)
                {
                    _NMULTI10 = value;
                    OnPropertyChanged("NMULTI10");
                }
            }
        }
        decimal _NMULTI10 { set; get; }

        /// <summary>
        /// nSequence_id is an ordinary int. Uniqueness and ordering among rows are not enforced
        /// here, so two objects may hold the same sequence value.
        /// </summary>
        public int nSequence_id
        {
            get => _nSequence_id;
            set
            {
                if (_nSequence_id != value)
                {
                    _nSequence_id = value;
                    OnPropertyChanged("nSequence_id");
                }
            }
        }
        int _nSequence_id { set; get; }

        /// <summary>
        /// The guidance text is stored independently of FlagForGuidance. Setting or clearing one
        /// never changes the other.
        /// </summary>
        public string MGUIDANCE
        {
            get => _MGUIDANCE;
            set
            {
                if (_MGUIDANCE != value)
                {
                    _MGUIDANCE = value;
                    OnPropertyChanged("MGUIDANCE");
                }
            }
        }
        string _MGUIDANCE { set; get; }

        /// <summary>
        /// cAuditcontrol is an unconstrained string. Any length or content, including null, is
        /// accepted and notified when it changes.
        /// </summary>
        public string cAuditcontrol
        {
            get => _cAuditcontrol;
            set
            {
                if (_cAuditcontrol != value)
                {
                    _cAuditcontrol = value;
                    OnPropertyChanged("cAuditcontrol");
                }
            }
        }
        string _cAuditcontrol { set; get; }

        /// <summary>
        /// These ten slots are bool? and so hold three states. The lifted != treats null as
        /// different from both true and false, so null to false, false to null and null to true
        /// each raise, while null to null raises nothing.
        /// </summary>
        public bool? lmulti1_anson
        {
            get => _lmulti1_anson;
            set
            {
                if (_lmulti1_anson != value)
                {
                    _lmulti1_anson = value;
                    OnPropertyChanged("lmulti1_anson");
                }
            }
        }
        bool? _lmulti1_anson { set; get; }

        public bool? lmulti2_anson
        {
            get => _lmulti2_anson;
            set
            {
                if (_lmulti2_anson != value)
                {
                    _lmulti2_anson = value;
                    OnPropertyChanged("lmulti2_anson");
                }
            }
        }
        bool? _lmulti2_anson { set; get; }

        public bool? lmulti3_anson
        {
            get => _lmulti3_anson;
            set
            {
                if (_lmulti3_anson != value)
                {
                    _lmulti3_anson = value;
                    OnPropertyChanged("lmulti3_anson");
                }
            }
        }
        bool? _lmulti3_anson { set; get; }

        public bool? lmulti4_anson
        {
            get => _lmulti4_anson;
            set
            {
                if (_lmulti4_anson != value)
                {
                    _lmulti4_anson = value;
                    OnPropertyChanged("lmulti4_anson");
                }
            }
        }
        bool? _lmulti4_anson { set; get; }

        public bool? lmulti5_anson
        {
            get => _lmulti5_anson;
            set
            {
                if (_lmulti5_anson != value)
                {
                    _lmulti5_anson = value;
                    OnPropertyChanged("lmulti5_anson");
                }
            }
        }
        bool? _lmulti5_anson { set; get; }

        public bool? lmulti6_anson
        {
            get => _lmulti6_anson;
            set
            {
                if (_lmulti6_anson != value)
                {
                    _lmulti6_anson = value;
                    OnPropertyChanged("lmulti6_anson");
                }
            }
        }
        bool? _lmulti6_anson { set; get; }

        public bool? lmulti7_anson
        {
            get => _lmulti7_anson;
            set
            {
                if (_lmulti7_anson != value)
                {
                    _lmulti7_anson = value;
                    OnPropertyChanged("lmulti7_anson");
                }
            }
        }
        bool? _lmulti7_anson { set; get; }

        public bool? lmulti8_anson
        {
            get => _lmulti8_anson;
            set
            {
                if (_lmulti8_anson != value)
                {
                    _lmulti8_anson = value;
                    OnPropertyChanged("lmulti8_anson");
                }
            }
        }
        bool? _lmulti8_anson { set; get; }

        public bool? lmulti9_anson
        {
            get => _lmulti9_anson;
            set
            {
                if (_lmulti9_anson != value)
                {
                    _lmulti9_anson = value;
                    OnPropertyChanged("lmulti9_anson");
                }
            }
        }
        bool? _lmulti9_anson { set; get; }

        public bool? lmulti10_anson
        {
            get => _lmulti10_anson;
            set
            {
                if (_lmulti10_anson != value)
                {
                    _lmulti10_anson = value;
                    OnPropertyChanged("lmulti10_anson");
                }
            }
        }
        bool? _lmulti10_anson { set; get; }

        /// <summary>
        /// Unlike the nullable lmulti*_anson group, these ten slots are plain bool, so "never set"
        /// and false share the same value.
        /// </summary>
        public bool LMULTI1_ACT
        {
            get => _LMULTI1_ACT;
            set
            {
                if (_LMULTI1_ACT != value)
                {
                    _LMULTI1_ACT = value;
                    OnPropertyChanged("LMULTI1_ACT");
                }
            }
        }
        bool _LMULTI1_ACT { set; get; }

        public bool LMULTI2_ACT
        {
            get => _LMULTI2_ACT;
            set
            {
                if (_LMULTI2_ACT != value)
                {
                    _LMULTI2_ACT = value;
                    OnPropertyChanged("LMULTI2_ACT");
                }
            }
        }
        bool _LMULTI2_ACT { set; get; }

        public bool LMULTI3_ACT
        {
            get => _LMULTI3_ACT;
            set
            {
                if (_LMULTI3_ACT != value)
                {
                    _LMULTI3_ACT = value;
                    OnPropertyChanged("LMULTI3_ACT");
                }
            }
        }
        bool _LMULTI3_ACT { set; get; }

        public bool LMULTI4_ACT
        {
            get => _LMULTI4_ACT;
            set
            {
                if (_LMULTI4_ACT != value)
                {
                    _LMULTI4_ACT = value;
                    OnPropertyChanged("LMULTI4_ACT");
                }
            }
        }
        bool _LMULTI4_ACT { set; get; }

        public bool LMULTI5_ACT
        {
            get => _LMULTI5_ACT;
            set
            {
                if (_LMULTI5_ACT != value)
                {
                    _LMULTI5_ACT = value;
                    OnPropertyChanged("LMULTI5_ACT");
                }
            }
        }
        bool _LMULTI5_ACT { set; get; }

        public bool LMULTI6_ACT
        {
            get => _LMULTI6_ACT;
            set
            {
                if (_LMULTI6_ACT != value)
                {
                    _LMULTI6_ACT = value;
                    OnPropertyChanged("LMULTI6_ACT");
                }
            }
        }
        bool _LMULTI6_ACT { set; get; }

        public bool LMULTI7_ACT
        {
            get => _LMULTI7_ACT;
            set
            {
                if (_LMULTI7_ACT != value)
                {
                    _LMULTI7_ACT = value;
                    OnPropertyChanged("LMULTI7_ACT");
                }
            }
        }
        bool _LMULTI7_ACT { set; get; }

        public bool LMULTI8_ACT
        {
            get => _LMULTI8_ACT;
            set
            {
                if (_LMULTI8_ACT != value)
                {
                    _LMULTI8_ACT = value;
                    OnPropertyChanged("LMULTI8_ACT");
                }
            }
        }
        bool _LMULTI8_ACT { set; get; }

        public bool LMULTI9_ACT
        {
            get => _LMULTI9_ACT;
            set
            {
                if (_LMULTI9_ACT != value)
                {
                    _LMULTI9_ACT = value;
                    OnPropertyChanged("LMULTI9_ACT");
                }
            }
        }
        bool _LMULTI9_ACT { set; get; }

        public bool LMULTI10_ACT
        {
            get => _LMULTI10_ACT;
            set
            {
                if (_LMULTI10_ACT != value)
                {
                    _LMULTI10_ACT = value;
                    OnPropertyChanged("LMULTI10_ACT");
                }
            }
        }
        bool _LMULTI10_ACT { set; get; }

        /// <summary>
        /// SurveyLevel is a plain int with no bounds check. Any nesting or grouping meaning is
        /// applied by code outside this class.
        /// </summary>
        public int SurveyLevel
        {
            get => _SurveyLevel;
            set
            {
                if (_SurveyLevel != value)
                {
                    _SurveyLevel = value;
                    OnPropertyChanged("SurveyLevel");
                }
            }
        }
        int _SurveyLevel { set; get; }

        /// <summary>
        /// CAnswer is stored as free text. Nothing here checks it against the CMULTI option strings
        /// or derives IsCompleted from it.
        /// </summary>
        public string CAnswer
        {
            get => _CAnswer;
            set
            {
                if (_CAnswer != value)
                {
                    _CAnswer = value;
                    OnPropertyChanged("CAnswer");
                }
            }
        }
        string _CAnswer { set; get; }

        /// <summary>
        /// Colours are kept as plain strings with no parsing, so an unrecognised colour name is
        /// stored and notified like any other text.
        /// </summary>
        public string CColor
        {
            get => _CColor;
            set
            {
                if (_CColor != value)
                {
                    _CColor = value;
                    OnPropertyChanged("CColor");
                }
            }
        }
        string _CColor { set; get; }

        public string CChoosenColor
        {
            get => _CChoosenColor;
            set
            {
                if (_CChoosenColor != value)
                {
                    _CChoosenColor = value;
                    OnPropertyChanged("CChoosenColor");
                }
            }
        }
        string _CChoosenColor { set; get; }

        /// <summary>
        /// This flag is independent of CChoosenColor. Changing the colour string does not set it,
        /// and setting it does not assign a colour.
        /// </summary>
        public bool FlagFor_CChoosenColor
        {
            get => _FlagFor_CChoosenColor;
            set
            {
                if (_FlagFor_CChoosenColor != value)
                {
                    _FlagFor_CChoosenColor = value;
                    OnPropertyChanged("FlagFor_CChoosenColor");
                }
            }
        }
        bool _FlagFor_CChoosenColor { set; get; }

        /// <summary>
        /// The two indent flags are separate bools that can both be true at once. Which one takes
        /// effect is decided by consumers.
        /// </summary>
        public bool FlagForIndent1
        {
            get => _FlagForIndent1;
            set
            {
                if (_FlagForIndent1 != value)
                {
                    _FlagForIndent1 = value;
                    OnPropertyChanged("FlagForIndent1");
                }
            }
        }
        bool _FlagForIndent1 { set; get; }

        public bool FlagForIndent2
        {
            get => _FlagForIndent2;
            set
            {
                if (_FlagForIndent2 != value)
                {
                    _FlagForIndent2 = value;
                    OnPropertyChanged("FlagForIndent2");
                }
            }
        }
        bool _FlagForIndent2 { set; get; }

        public bool FlagForGuidance
        {
            get => _FlagForGuidance;
            set
            {
                if (_FlagForGuidance != value)
                {
                    _FlagForGuidance = value;
                    OnPropertyChanged("FlagForGuidance");
                }
            }
        }
        bool _FlagForGuidance { set; get; }

        /// <summary>
        /// FlagForBlack, FlagForGreen and FlagForRed are three independent bools. Nothing prevents
        /// more than one being true, so any precedence among them is chosen by consumers.
        /// </summary>
        public bool FlagForBlack
        {
            get => _FlagForBlack;
            set
            {
                if (_FlagForBlack != value)
                {
                    _FlagForBlack = value;
                    OnPropertyChanged("FlagForBlack");
                }
            }
        }
        bool _FlagForBlack { set; get; }

        public bool FlagForGreen
        {
            get => _FlagForGreen;
            set
            {
                if (_FlagForGreen != value)
                {
                    _FlagForGreen = value;
                    OnPropertyChanged("FlagForGreen");
                }
            }
        }
        bool _FlagForGreen { set; get; }

        public bool FlagForRed
        {
            get => _FlagForRed;
            set
            {
                if (_FlagForRed != value)
                {
                    _FlagForRed = value;
                    OnPropertyChanged("FlagForRed");
                }
            }
        }
        bool _FlagForRed { set; get; }

        /// <summary>
        /// The show/hide flags only record visibility. Hiding the answer, note or photo leaves
        /// CAnswer, CNote and the photo strings untouched.
        /// </summary>
        public bool CAnsverShowHide
        {
            get => _CAnsverShowHide;
            set
            {
                if (_CAnsverShowHide != value)
                {
                    _CAnsverShowHide = value;
                    OnPropertyChanged("CAnsverShowHide");
                }
            }
        }
        bool _CAnsverShowHide { set; get; }

        public string CNote
        {
            get => _CNote;
            set
            {
                if (_CNote != value)
                {
                    _CNote = value;
                    OnPropertyChanged("CNote");
                }
            }
        }
        string _CNote { set; get; }

        public bool CNoteShowHide
        {
            get => _CNoteShowHide;
            set
            {
                if (_CNoteShowHide != value)
                {
                    _CNoteShowHide = value;
                    OnPropertyChanged("CNoteShowHide");
                }
            }
        }
        bool _CNoteShowHide { set; get; }

        /// <summary>
        /// ShowHide is a separate flag from the per-part CAnsverShowHide, CNoteShowHide and
        /// CPhotoShowHide. None of these setters changes the others.
        /// </summary>
        public bool ShowHide
        {
            get => _ShowHide;
            set
            {
                if (_ShowHide != value)
                {
                    _ShowHide = value;
                    OnPropertyChanged("ShowHide");
                }
            }
        }
        bool _ShowHide { set; get; }

        public string CPhoto
        {
            get => _CPhoto;
            set
            {
                if (_CPhoto != value)
                {
                    _CPhoto = value;
                    OnPropertyChanged("CPhoto");
                }
            }
        }
        string _CPhoto { set; get; }

        public string PhotoNotes
        {
            get => _PhotoNotes;
            set
            {
                if (_PhotoNotes != value)
                {
                    _PhotoNotes = value;
                    OnPropertyChanged("PhotoNotes");
                }
            }
        }
        string _PhotoNotes { set; get; }

        /// <summary>
        /// PhotoNames is a single string. Any separator between names is a convention of its
        /// callers, since nothing here splits or validates it.
        /// </summary>
        public string PhotoNames
        {
            get => _PhotoNames;
            set
            {
                if (_PhotoNames != value)
                {
                    _PhotoNames = value;
                    OnPropertyChanged("PhotoNames");
                }
            }
        }
        string _PhotoNames { set; get; }

        /// <summary>
        /// String comparison here first checks reference identity, so reassigning the same instance
        /// is cheap. A different instance of equal length is compared character by character, which
        /// on large base64 images scans the whole string on every assignment.
        /// </summary>
        public string Photo_Base64For_Img1
        {
            get => _Photo_Base64For_Img1;
            set
            {
                if (_Photo_Base64For_Img1 != value)
                {
                    _Photo_Base64For_Img1 = value;
                    OnPropertyChanged("Photo_Base64For_Img1");
                }
            }
        }
        string _Photo_Base64For_Img1 { set; get; }

        public string Photo_Base64For_Img2
        {
            get => _Photo_Base64For_Img2;
            set
            {
                if (_Photo_Base64For_Img2 != value)
                {
                    _Photo_Base64For_Img2 = value;
                    OnPropertyChanged("Photo_Base64For_Img2");
                }
            }
        }
        string _Photo_Base64For_Img2 { set; get; }

        public string Photo_Base64For_Img3
        {
            get => _Photo_Base64For_Img3;
            set
            {
                if (_Photo_Base64For_Img3 != value)
                {
                    _Photo_Base64For_Img3 = value;
                    OnPropertyChanged("Photo_Base64For_Img3");
                }
            }
        }
        string _Photo_Base64For_Img3 { set; get; }

        public bool CPhotoShowHide
        {
            get => _CPhotoShowHide;
            set
            {
                if (_CPhotoShowHide != value)
                {
                    _CPhotoShowHide = value;
                    OnPropertyChanged("CPhotoShowHide");
                }
            }
        }
        bool _CPhotoShowHide { set; get; }

        /// <summary>
        /// This is the first of ten per-slot colour strings. Like CColor, each is stored unparsed
        /// and notifies only on an ordinal change.
        /// </summary>
        public string cmulti1_color
        {
            get => _cmulti1_color;
            set
            {
                if (_cmulti1_color != value)
                {
                    _cmulti1_color = value;
                    OnPropertyChanged("cmulti1_color");
                }
            }
        }
        string _cmulti1_color { set; get; }

        public string cmulti2_color
        {
            get => _cmulti2_color;
            set
            {
                if (_cmulti2_color != value)
                {
                    _cmulti2_color = value;
                    OnPropertyChanged("cmulti2_color");
                }
            }
        }
        string _cmulti2_color { set; get; }

        public string cmulti3_color
        {
            get => _cmulti3_color;
            set
            {
                if (_cmulti3_color != value)
                {
                    _cmulti3_color = value;
                    OnPropertyChanged("cmulti3_color");
                }
            }
        }
        string _cmulti3_color { set; get; }

        public string cmulti4_color
        {
            get => _cmulti4_color;
            set
            {
                if (_cmulti4_color != value)
                {
                    _cmulti4_color = value;
                    OnPropertyChanged("cmulti4_color");
                }
            }
        }
        string _cmulti4_color { set; get; }

        public string cmulti5_color
        {
            get => _cmulti5_color;
            set
            {
                if (_cmulti5_color != value)
                {
                    _cmulti5_color = value;
                    OnPropertyChanged("cmulti5_color");
                }
            }
        }
        string _cmulti5_color { set; get; }

        public string cmulti6_color
        {
            get => _cmulti6_color;
            set
            {
                if (_cmulti6_color != value)
                {
                    _cmulti6_color = value;
                    OnPropertyChanged("cmulti6_color");
                }
            }
        }
        string _cmulti6_color { set; get; }

        public string cmulti7_color
        {
            get => _cmulti7_color;
            set
            {
                if (_cmulti7_color != value)
                {
                    _cmulti7_color = value;
                    OnPropertyChanged("cmulti7_color");
                }
            }
        }
        string _cmulti7_color { set; get; }

        public string cmulti8_color
        {
            get => _cmulti8_color;
            set
            {
                if (_cmulti8_color != value)
                {
                    _cmulti8_color = value;
                    OnPropertyChanged("cmulti8_color");
                }
            }
        }
        string _cmulti8_color { set; get; }

        public string cmulti9_color
        {
            get => _cmulti9_color;
            set
            {
                if (_cmulti9_color != value)
                {
                    _cmulti9_color = value;
                    OnPropertyChanged("cmulti9_color");
                }
            }
        }
        string _cmulti9_color { set; get; }

        public string cmulti10_color
        {
            get => _cmulti10_color;
            set
            {
                if (_cmulti10_color != value)
                {
                    _cmulti10_color = value;
                    OnPropertyChanged("cmulti10_color");
                }
            }
        }
        string _cmulti10_color { set; get; }

        /// <summary>
        /// DateTime != compares ticks only and ignores Kind. Assigning a Utc value with the same
        /// ticks over a Local one raises nothing and keeps the old Kind. Nothing in the class sets
        /// this timestamp when other properties change.
        /// </summary>
        public DateTime TUPDATE_DTIME
        {
            get => _TUPDATE_DTIME;
            set
            {
                if (_TUPDATE_DTIME != value)
                {
                    _TUPDATE_DTIME = value;
                    OnPropertyChanged("TUPDATE_DTIME");
                }
            }
        }
        DateTime _TUPDATE_DTIME { set; get; }

        /// <summary>
        /// The two bool? flags use the same three-state guard as the anson group. Setting one never
        /// changes the other.
        /// </summary>
        public bool? lOKOn
        {
            get => _lOKOn;
            set
            {
                if (_lOKOn != value)
                {
                    _lOKOn = value;
                    OnPropertyChanged("lOKOn");
                }
            }
        }
        bool? _lOKOn { get; set; }

        public bool? lEAOn
        {
            get => _lEAOn;
            set
            {
                if (_lEAOn != value)
                {
                    _lEAOn = value;
                    OnPropertyChanged("lEAOn");
                }
            }
        }
        bool? _lEAOn { get; set; }

        /// <summary>
        /// The getter and setter use _answerAll_IsOn, whose casing differs from the property, while
        /// the event still reports the property name "AnswerAll_IsOn".
        /// </summary>
        public bool AnswerAll_IsOn
        {
            get => _answerAll_IsOn;
            set
            {
                if (_answerAll_IsOn != value)
                {
                    _answerAll_IsOn = value;
                    OnPropertyChanged("AnswerAll_IsOn");
                }
            }
        }
        /// <summary>
        /// Unlike the other backing members, this one is public. Code outside the class can assign
        /// it directly, and such writes change what AnswerAll_IsOn returns without raising its
        /// event.
        /// </summary>
        public bool _answerAll_IsOn { get; set; }

        /// <summary>
        /// TemplOKOn is a separate bool? from lOKOn. No setter copies between them, so any saving
        /// or restoring of one through the other happens in callers.
        /// </summary>
        public bool? TemplOKOn
        {
            get => _TemplOKOn;
            set
            {
                if (_TemplOKOn != value)
                {
                    _TemplOKOn = value;
                    OnPropertyChanged("TemplOKOn");
                }
            }
        }
        bool? _TemplOKOn { set; get; }

        public bool LPROMPT
        {
            get => _LPROMPT;
            set
            {
                if (_LPROMPT != value)
                {
                    _LPROMPT = value;
                    OnPropertyChanged("LPROMPT");
                }
            }
        }
        bool _LPROMPT { set; get; }

        /// <summary>
        /// Def_LPROMPT and LPROMPT are independent values. Setting either never copies to the
        /// other, so any reset of LPROMPT to Def_LPROMPT is done by callers.
        /// </summary>
        public bool Def_LPROMPT
        {
            get => _Def_LPROMPT;
            set
            {
                if (_Def_LPROMPT != value)
                {
                    _Def_LPROMPT = value;
                    OnPropertyChanged("Def_LPROMPT");
                }
            }
        }
        bool _Def_LPROMPT { set; get; }

        public bool LCAPTION
        {
            get => _LCAPTION;
            set
            {
                if (_LCAPTION != value)
                {
                    _LCAPTION = value;
                    OnPropertyChanged("LCAPTION");
                }
            }
        }
        bool _LCAPTION { set; get; }

        /// <summary>
        /// LCAPTION_TEMP is a string while LCAPTION is a bool. No conversion happens between them
        /// here.
        /// </summary>
        public string LCAPTION_TEMP
        {
            get => _LCAPTION_TEMP;
            set
            {
                if (_LCAPTION_TEMP != value)
                {
                    _LCAPTION_TEMP = value;
                    OnPropertyChanged("LCAPTION_TEMP");
                }
            }
        }
        string _LCAPTION_TEMP { set; get; }

        /// <summary>
        /// The button background colours are plain strings with no default. A new instance holds
        /// null until a caller assigns one.
        /// </summary>
        public string BtnYes_BGColor
        {
            get => _BtnYes_BGColor;
            set
            {
                if (_BtnYes_BGColor != value)
                {
                    _BtnYes_BGColor = value;
                    OnPropertyChanged("BtnYes_BGColor");
                }
            }
        }
        string _BtnYes_BGColor { set; get; }

        public string BtnNO_BGColor
        {
            get => _BtnNO_BGColor;
            set
            {
                if (_BtnNO_BGColor != value)
                {
                    _BtnNO_BGColor = value;
                    OnPropertyChanged("BtnNO_BGColor");
                }
            }
        }
        string _BtnNO_BGColor { set; get; }

        /// <summary>
        /// The backing member _qBtn_BGColor differs in casing from the property, but the event
        /// string uses the property name exactly.
        /// </summary>
        public string QBtn_BGColor
        {
            get => _qBtn_BGColor;
            set
            {
                if (_qBtn_BGColor != value)
                {
                    _qBtn_BGColor = value;
                    OnPropertyChanged("QBtn_BGColor");
                }
            }
        }
        string _qBtn_BGColor { set; get; }

        public string QBtn_Content
        {
            get => _qBtn_Content;
            set
            {
                if (_qBtn_Content != value)
                {
                    _qBtn_Content = value;
                    OnPropertyChanged("QBtn_Content");
                }
            }
        }
        string _qBtn_Content { set; get; }

        /// <summary>
        /// IsExpanded is stored like any other bool. Changing it affects no other property and
        /// raises only "IsExpanded".
        /// </summary>
        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    OnPropertyChanged("IsExpanded");
                }
            }
        }
        bool _isExpanded { set; get; }

        /// <summary>
        /// IsCompleted is not computed from answers or flags. It changes only when a caller assigns
        /// it.
        /// </summary>
        public bool IsCompleted
        {
            get => _isCompleted;
            set
            {
                if (_isCompleted != value)
                {
                    _isCompleted = value;
                    OnPropertyChanged("IsCompleted");
                }
            }
        }
        bool _isCompleted { set; get; }

        public string QRPerson
        {
            get => _QRPerson;
            set
            {
                if (_QRPerson != value)
                {
                    _QRPerson = value;
                    OnPropertyChanged("QRPerson");
                }
            }
        }
        string _QRPerson { set; get; }

        /// <summary>
        /// cMultiSelectOptions is separate from Def_MultiSelectOptions. Neither setter copies into
        /// the other.
        /// </summary>
        public string cMultiSelectOptions
        {
            get => _cMultiSelectOptions;
            set
            {
                if (_cMultiSelectOptions != value)
                {
                    _cMultiSelectOptions = value;
                    OnPropertyChanged("cMultiSelectOptions");
                }
            }
        }
        string _cMultiSelectOptions { get; set; }

        /// <summary>
        /// This is a plain auto-property with no change guard and no event, so listeners are never
        /// told when Def_MultiSelectOptions changes.
        /// </summary>
        public string Def_MultiSelectOptions
        {
            set;
            get;
        }

        //******************Propperty Implentation End**************\\

        public SSurvey_LevelMerged(){

        }

        /// <summary>
        /// Subscribers run synchronously on the thread that performs the set. Each setter returns
        /// only after every handler has finished.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every guarded setter calls this exactly once per actual change. Because it is protected
        /// virtual, a derived class can override it to add work on each change, and it should still
        /// raise the event.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The null check skips raising when nothing is subscribed, so setting properties on an
            // object that no one observes, for example while filling a new instance, creates no
            // event arguments.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
