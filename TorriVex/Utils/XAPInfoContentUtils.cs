/*
 * Wraps one XAPClass value in a plain get/set property, which stays null until a caller assigns
 * it.
 */
using TorriVex.ViewsModel;

using Ionic.Zip;

namespace TorriVex.Utils
{
    public class XAPInfoContentUtils
    {
        private XAPClass _xap;

        public XAPClass xap
        {
            get { return _xap; }
            set { _xap = value; }
        }

        public XAPInfoContentUtils()
        {

        }
    }
}
