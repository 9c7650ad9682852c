namespace Quest.MaintenancePlan.PL.Builder.DtsBuilder
{
	// Values of package properties, numbered as the SSIS object model numbers them in package XML.

	internal enum DtsCheckpointUsage
	{
		Never = 0
	}

	/// <summary>
	/// Values line up with CompletionType, which links cast to and from.
	/// </summary>
	internal enum DtsExecResult
	{
		Success = 0,
		Failure = 1,
		Completion = 2
	}

	internal enum DtsFilterKind
	{
		Exclusion = 1
	}

	internal enum DtsForcedExecResult
	{
		None = -1
	}

	internal enum DtsLoggingMode
	{
		UseParentSetting = 0
	}

	internal enum DtsPackageType
	{
		SQLDBMaint = 6
	}

	/// <summary>
	/// Values line up with LinkConstraintType, which links cast to and from.
	/// </summary>
	internal enum DtsPrecedenceEvalOp
	{
		Expression = 1,
		Constraint = 2,
		ExpressionAndConstraint = 3,
		ExpressionOrConstraint = 4
	}

	internal enum DtsPriorityClass
	{
		Default = 0
	}

	internal enum DtsProtectionLevel
	{
		ServerStorage = 5
	}

	internal enum DtsTransactionOption
	{
		Supported = 1
	}

	/// <summary>
	/// Type of a variable value, numbered as System.TypeCode.
	/// </summary>
	internal enum DtsTypeCode
	{
		Object = 1,
		DBNull = 2,
		Boolean = 3,
		Char = 4,
		SByte = 5,
		Byte = 6,
		Int16 = 7,
		UInt16 = 8,
		Int32 = 9,
		UInt32 = 10,
		Int64 = 11,
		UInt64 = 12,
		Single = 13,
		Double = 14,
		Decimal = 15,
		DateTime = 16,
		String = 18
	}

	/// <summary>
	/// Kind of a connection manager; DtsConnection maps each to its CreationName.
	/// </summary>
	internal enum CreateConnectionType
	{
		Odbc,
		OleDb,
		Excel,
		Ado,
		AdoNetOleDb,
		AdoNetSql,
		SqlMobile
	}
}
