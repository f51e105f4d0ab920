/*
 * Base for external meters: an identifier set once by the subclass constructor, a name,
 * overridable settings and a free Tag.
 */
namespace Valnelix.ExternalDevices {
    public class ExternalMeter {
        public string GUId { get; protected set; }
        public string Name { get; set; }

        public virtual MeterSettings Settings { get; protected set; }

        public object Tag { get; set; }

        protected ExternalMeter(string guid) {
            this.GUId = guid;
        }
    }
}
