/*
 * Attribute holding a display name, which CSVParser.GetObjectHeader uses as the column title in
 * place of the member name.
 */
using System;

namespace ZALRAZO.Unity
{
    public class NameAttribute : Attribute
    {
        private string _name;

        public NameAttribute(string name)
        {
            _name = name;
        }

        public virtual string name
        {
            get
            {
                return _name;
            }
        }
    }
}
