// Stand-in for the inspector's ReadOnly attribute: a marker only.
public class ReadOnlyAttribute : System.Attribute {
}
