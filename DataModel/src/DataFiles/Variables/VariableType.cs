namespace DataModel.Data.DataFiles.Variables
{
    /// <summary>
    /// The type of a variable's values. Numeric is 1 and Text 2, as in a SAS transport NAMESTR;
    /// names that mean the same type share its value.
    /// </summary>
    public enum VariableType
    {
        Undefined = 0,
        NONE = 0,
        Numeric = 1,
        Number = 1,
        NUMERIC = 1,
        Text = 2,
        String = 2,
        Character = 2,
        CHARACTER = 2,
        Boolean = 3,
        Date = 4,
        Dichotomous = 5,
        Group = 6,
        Derived = 7,
        SQLVariable = 7,
        Transformation = 7,
        Calculated = 7
    }
}
