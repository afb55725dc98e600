/*
 * Pairs an integer material type id with its name as a plain get/set data object with no
 * validation.
 */
namespace Fendanor.Model
{
    public class MaterialType
    {
        private int _typeId;
        public int typeId
        {
            get { return _typeId; }
            set { _typeId = value; }
        }
        private string _typeName;
        public string typeName
        {
            get { return _typeName; }
            set { _typeName = value; }
        }
    }
}
