/*
 * Holds one house type as a plain data object: an id and name, five charge-mode ints each matched
 * by number to a mode-name string, some flags, a default product string, six System.Drawing images
 * and a folder name. Every property reads and writes its own private field with no checks, so
 * values are stored exactly as assigned. A new instance starts with ints at 0, bools false, and
 * every string and Image null, so code that reads them must handle null before drawing or showing
 * them.
 */
using System.Drawing;

namespace Fendanor.Model
{
    public class HouseType
    {
        private int typeId;
        public int TypeId
        {
            get { return typeId; }
            set { typeId = value; }
        }
        private string typeName;
        public string TypeName
        {
            get { return typeName; }
            set { typeName = value; }
        }
        private int chargMode1;
        /// <summary>
        /// The five ChargMode values are independent ints. The class does not tie ChargModeN to
        /// ModeNameN, so whoever fills the object must keep each numbered pair in step, for example
        /// ChargMode3 with ModeName3.
        /// </summary>
        public int ChargMode1
        {
            get { return chargMode1; }
            set { chargMode1 = value; }
        }
        private int chargMode2;
        public int ChargMode2
        {
            get { return chargMode2; }
            set { chargMode2 = value; }
        }
        private int chargMode3;
        public int ChargMode3
        {
            get { return chargMode3; }
            set { chargMode3 = value; }
        }
        private int chargMode4;
        public int ChargMode4
        {
            get { return chargMode4; }
            set { chargMode4 = value; }
        }
        private int chargMode5;
        public int ChargMode5
        {
            get { return chargMode5; }
            set { chargMode5 = value; }
        }
        private string modeName1;
        /// <summary>
        /// ModeName1 to ModeName5 default to null, and an unset name gets no fallback here.
        /// </summary>
        public string ModeName1
        {
            get { return modeName1; }
            set { modeName1 = value; }
        }
        private string modeName2;
        public string ModeName2
        {
            get { return modeName2; }
            set { modeName2 = value; }
        }
        private string modeName3;
        public string ModeName3
        {
            get { return modeName3; }
            set { modeName3 = value; }
        }
        private string modeName4;
        public string ModeName4
        {
            get { return modeName4; }
            set { modeName4 = value; }
        }
        private string modeName5;
        public string ModeName5
        {
            get { return modeName5; }
            set { modeName5 = value; }
        }
        private int _isSofa;
        /// <summary>
        /// isSofa is an int rather than a bool, so any number can be stored, and readers must
        /// decide what each value means.
        /// </summary>
        public int isSofa
        {
            get { return _isSofa; }
            set { _isSofa = value; }
        }
        private bool _isVisual;
        public bool isVisual
        {
            get { return _isVisual; }
            set { _isVisual = value; }
        }
        private string _defaultProduct;
        public string defaultProduct
        {
            get { return _defaultProduct; }
            set { _defaultProduct = value; }
        }
        private Image imageOpen;
        /// <summary>
        /// The image properties hold references to System.Drawing.Image objects, which are
        /// disposable. This class never disposes them, so whoever assigns an image stays
        /// responsible for its lifetime.
        /// </summary>
        public Image ImageOpen
        {
            get { return imageOpen; }
            set { imageOpen = value; }
        }
        private Image imageOpenHover;
        public Image ImageOpenHover
        {
            get { return imageOpenHover; }
            set { imageOpenHover = value; }
        }
        private Image imageOpen2;
        public Image ImageOpen2
        {
            get { return imageOpen2; }
            set { imageOpen2 = value; }
        }
        private Image imageOpenHover2;
        public Image ImageOpenHover2
        {
            get { return imageOpenHover2; }
            set { imageOpenHover2 = value; }
        }
        private Image imageClose;
        public Image ImageClose
        {
            get { return imageClose; }
            set { imageClose = value; }
        }
        private Image imageCloseHover;
        public Image ImageCloseHover
        {
            get { return imageCloseHover; }
            set { imageCloseHover = value; }
        }

        private string imageFolderName;
        /// <summary>
        /// ImageFolderName is a plain string kept beside the images, and nothing here loads images
        /// from it.
        /// </summary>
        public string ImageFolderName
        {
            get { return imageFolderName; }
            set { imageFolderName = value; }
        }

        private int _leFendanorId;
        public int leFendanorId
        {
            get { return _leFendanorId; }
            set { _leFendanorId = value; }
        }
    }
}
