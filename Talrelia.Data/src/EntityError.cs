using System.Text;
using System.Collections.Generic;

namespace Talrelia.Data
{
	public class EntityError
	{
		#region - Public Properties -

		private string _entityResourceName = string.Empty;      
		/// <summary>
		/// Name of the property found in <see cref="Talrelia.Data.Properties.Resources"/> that will be used for error generation.
		/// e.g., EntityRequiredMemo
		/// </summary>
		public string ResourceName
		{
			get { return _entityResourceName; }
			set { _entityResourceName = value; }
		}

		private List<object> _parameters = new List<object>();
		/// <summary>
		/// Dynamic list of parameters that will be interpolated into the message format defined by <see cref="ResourceName"/>.
		/// </summary>
		public List<object> Parameters
		{
			get
			{
				return _parameters;
			}
			set
			{
				_parameters = value;
			}
		}

		private EntityBase _objectInError;
		/// <summary>
		/// Actual object reference causing this validation message. (transient)
		/// </summary>
		public EntityBase ObjectInError
		{
			get { return _objectInError; }
			set { _objectInError = value; }
		}

		private List<EntityBase> _childEntities = new List<EntityBase>();

		/// <summary>
		/// Child entities that would also have validation errors related to <see cref="ObjectInError"/>.
		/// </summary>
		public List<EntityBase> ChildEntities
		{
			get { return _childEntities; }
			set { _childEntities = value; }
		}

		public string Message
		{
			get
			{
				string message = string.Empty;

				try
				{
					message = string.Format(Talrelia.Data.Properties.Resources.ResourceManager.GetString(ResourceName), Parameters.ToArray());
				}
				catch
				{
				}

				return message;
			}
		} 
		#endregion
	}
}
