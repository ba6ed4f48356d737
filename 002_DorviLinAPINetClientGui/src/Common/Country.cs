/*
 * Holds a country's code and name as plain settable properties and formats them for display as
 * code, dash, name.
 */
namespace DorviLin.API.NetClient.Gui.Common {
    public class Country {
        #region Public bindings

        private string code;
        /// <summary>
        /// Country code.
        /// </summary>
        public string Code {
            get {
                return code;
            }
            set {
                code = value;
            }
        }

        private string name;
        /// <summary>
        /// Contains country name.
        /// </summary>
        public string Name {
            get {
                return name;
            }
            set {
                name = value;
            }
        }

        #endregion
        /// <summary>
        /// Human readable text.
        /// </summary>
        /// <returns>Code + " - " + Name</returns>
        public override string ToString() {
            // A null part joins as empty text, so Code "DE" with a null Name gives "DE - "; the
            // separator always appears.
            return Code + " - " + Name;
        }
    }
}
