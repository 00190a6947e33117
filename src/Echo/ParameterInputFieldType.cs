/*
 * How a parameter's value is entered: typed by hand or chosen from a dropdown.
 */
namespace Echo {
    public enum ParameterInputFieldType {
        MANUAL,
        DROPDOWN
    }
}
