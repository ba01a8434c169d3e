using Dexterra.Explorer.Adapter;

namespace Beldavia.DexterraAdapter.BeldaviaV3Client
{
	/// <summary>
	/// Implementation of the IAdapterConnection interface for the BELDAVIAV3 Adapter.
	/// </summary>
	public class AdapterConnection : IAdapterConnection
	{
		private Server			_server;
		private Adapter			_adapter;
		private string			_connectionString = string.Empty;
		private string			_name = string.Empty;

		/// <summary>
		/// Contructor
		/// </summary>
		public AdapterConnection()
		{
			_server		=	new Dexterra.Explorer.Adapter.Server();
			_adapter	=	new Dexterra.Explorer.Adapter.Adapter();
		}

		/// <summary>
		/// Implementation of the IAdapterConnection ConnectionString property.
		/// </summary>
		public string ConnectionString
		{
			get{
				return _connectionString;
			}

			set{
				_connectionString = value;
			}
		}

		/// <summary>
		/// Implementation of the IAdapterConnection Server property.
		/// </summary>
		public Server Server {get{return _server;} set{_server=value;}}

		/// <summary>
		/// Implementation of the IAdapterConnection Name property.
		/// </summary>
		public string Name {get{return _name;} set{_name=value;}}

		/// <summary>
		/// Implementation of the IAdapterConnection Adapter property.
		/// </summary>
		public Adapter Adapter {get{return _adapter;} set{_adapter=value;}}
	}
}
