/*
 * Holds an id and a caption, where setting either one also fills the other while that other is
 * still null or empty.
 */
using System;

namespace Beldavia.DexterraAdapter.BeldaviaV3Server
{
    public class Identifier
    {
        private string _id = String.Empty;
        private string _caption = String.Empty;

        public Identifier()
        {
            _id = String.Empty;
            _caption = String.Empty;
        }

        public Identifier(string id, string caption)
        {
            _id = id;
            _caption = caption;
        }

        public string ID
        {
            get { return _id; }
            set 
            { 
                _id = value; 
                // On a fresh instance, ID = "A7" sets Caption to "A7" too, but a later ID = "B2"
                // leaves Caption as "A7".
                if (_caption == null || _caption == String.Empty)
                {
                    _caption = value;
                }
            }
        }

        public string Caption
        {
            get { return _caption; }
            set
            {
                _caption = value;
                // Same mirror rule in reverse: a caption fills an empty id.
                if (_id == null || _id == String.Empty)
                {
                    _id = value;
                }
            }
        }
    }
}
