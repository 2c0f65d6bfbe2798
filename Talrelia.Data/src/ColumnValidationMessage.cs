namespace Talrelia.Data
{
	/// <summary>
	/// This entity is used to manage validation messages raised related to a table's column.
	/// </summary>
	public class ColumnValidationMessage
	{
		#region - Public Properties -

		/// <summary>
		/// Gets or sets the name of the column having the validation message.
		/// </summary>
		public string ColumnName { get; set; }
		/// <summary>
		/// Gets or sets message describing the validation issue related to <see cref="ColumnName"/>.
		/// </summary>
		public EntityError Message { get; set; }

		#endregion
	}
}
