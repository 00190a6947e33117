namespace Echo.Scenario
{
    /// <summary>
    /// Parameter value tagged with the field it fills, how it changed and which actor made it;
    /// built only through the factory methods below.
    /// </summary>
    public struct FloatValue : IParameterValue<float>
    {
        public string fieldName { get; private set; }
        public float value { get; private set; }
        public ChangeType type { get; private set; }
        public int ownerActorNumber { get; private set; }

        /// <summary>
        /// Initialization values (default, min, max) always carry owner actor 1 and type
        /// INITIALIZATION_VALUE.
        /// </summary>
        public static FloatValue Default(float value)
        {
            return new FloatValue()
            {
                fieldName = "defaultValue",
                value = value,
                type = ChangeType.INITIALIZATION_VALUE,
                ownerActorNumber = 1
            };
        }
        public static FloatValue Min(float value)
        {
            return new FloatValue()
            {
                fieldName = "minValue",
                value = value,
                type = ChangeType.INITIALIZATION_VALUE,
                ownerActorNumber = 1
            };
        }
        public static FloatValue Max(float value)
        {
            return new FloatValue()
            {
                fieldName = "maxValue",
                value = value,
                type = ChangeType.INITIALIZATION_VALUE,
                ownerActorNumber = 1
            };
        }
        /// <summary>
        /// Current and User both write "currentValue"; only Current lets the caller choose the
        /// change type.
        /// </summary>
        public static FloatValue Current(float value, ChangeType type, int ownerActorNumber = 1)
        {
            return new FloatValue()
            {
                fieldName = "currentValue",
                value = value,
                type = type,
                ownerActorNumber = ownerActorNumber
            };
        }
        /// <summary>
        /// Shorthand for Current with ChangeType.USER_VALUE.
        /// </summary>
        public static FloatValue User(float value, int ownerActorNumber)
        {
            return new FloatValue()
            {
                fieldName = "currentValue",
                value = value,
                type = ChangeType.USER_VALUE,
                ownerActorNumber = ownerActorNumber
            };
        }
    }

    /// <summary>
    /// Integer counterpart of FloatValue with the same field names and owner rules, but without a
    /// User factory.
    /// </summary>
    public struct IntValue : IParameterValue<int>
    {
        public string fieldName { get; private set; }
        public int value { get; private set; }
        public ChangeType type { get; private set; }
        public int ownerActorNumber { get; private set; }

        public static IntValue Default(int value)
        {
            return new IntValue()
            {
                fieldName = "defaultValue",
                value = value,
                type = ChangeType.INITIALIZATION_VALUE,
                ownerActorNumber = 1
            };
        }
        public static IntValue Min(int value)
        {
            return new IntValue()
            {
                fieldName = "minValue",
                value = value,
                type = ChangeType.INITIALIZATION_VALUE,
                ownerActorNumber = 1
            };
        }
        public static IntValue Max(int value)
        {
            return new IntValue()
            {
                fieldName = "maxValue",
                value = value,
                type = ChangeType.INITIALIZATION_VALUE,
                ownerActorNumber = 1
            };
        }
        public static IntValue Current(int value, ChangeType type, int ownerActorNumber = 1)
        {
            return new IntValue()
            {
                fieldName = "currentValue",
                value = value,
                type = type,
                ownerActorNumber = ownerActorNumber
            };
        }
    }
}
