namespace Quest.MaintenancePlan.PL.Builder.DtsBuilder
{
	/// <summary>
	/// Data type codes of package XML (the DTS:DataType attribute), numbered as the SSIS object
	/// model numbers them. EmptyFieldDataType (DT_EMPTY) writes no DataType attribute;
	/// FieldDataVariant (DT_VARIANT) takes the code from the value's runtime type.
	/// </summary>
	internal enum DataType
	{
		EmptyFieldDataType = 0,
		DT_NULL = 1,
		DT_I2 = 2,
		DT_I4 = 3,
		DT_R4 = 4,
		DT_R8 = 5,
		DT_DATE = 7,
		DT_String = 8,
		DT_BOOL = 11,
		FieldDataVariant = 12,
		DT_I1 = 16,
		DT_UI1 = 17,
		DT_UI2 = 18,
		DT_UI4 = 19,
		DT_I8 = 20,
		DT_UI8 = 21,
		DT_GUID = 72,
		DT_BYTES = 128,
		DT_NUMERIC = 131,
		DT_DBTIMESTAMP = 135
	}
}
