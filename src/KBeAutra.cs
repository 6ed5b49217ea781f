namespace KBeAutraBD
{
    using System;
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using Midas;
    using KactusDiscovery;
    using KBeAutraBD.ServiceReference;

    /// <summary>
    /// Clase KBeAutra.
    /// Hereda de las interfaces IKBeAutra, IAppServer y de IDisposable
    /// </summary>
    [ProgId("KBeAutraBD.KBeAutra")]
    [GuidAttribute("1BD8B45D-AB7C-4064-B68B-5B0632BD03B2")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class KBeAutra : IKBeAutra, IAppServer, IDisposable
    {
        // Campos de la clase
        private IKBeAutraWCF com;
        /// <summary>
        /// Last input passed to ProgramLogin, kept so InicializaServer can log in again with the
        /// same data after a reconnect.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        /// <summary>
        /// Error text from the replayed login in InicializaServer. It becomes the COMException
        /// message when the login returns 1.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Connection values from the last Set_Appserver call, reused by InicializaServer to
        /// rebuild the channel.
        /// </summary>
        private string g_servidor;
        private string g_baseDatos;
        /// <summary>
        /// Text sent to COM callers after a timeout or a dropped connection on operations that are
        /// not retried.
        /// </summary>
        private string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Es necesario un constructor explícito para cada clase de servidor que exponga una interfaz
        /// </summary>
        public KBeAutra()
        {

        }

        /// <summary>
        /// Rebuilds the channel and logs in again with the stored values. The contract uses
        /// SessionMode.Required, so a new channel has no session state until ProgramLogin runs on
        /// it. The channel must be built before the login, because the login runs over whatever
        /// channel com holds.
        /// </summary>
        private void InicializaServer()
        {
            // Needs Set_Appserver to have been called once, or both values are null here.
            Set_Appserver(g_servidor, g_baseDatos);

            // ProgramLogin does not throw on a communication failure or a timeout; it returns 0.
            // So a relogin that cannot reach the server does not stop here, and the caller's retry
            // runs anyway. Only a result of exactly 1 raises an error.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Parámetros de conexión y creación de instancia del servidor	
        /// </summary>
		/// <param name="pStServidor"></param>
		/// <param name="pStBaseDatos"></param>
        public void Set_Appserver(string pStServidor, string pStBaseDatos)
        {
            // Stored before the channel is created, so a later reconnect uses the same connection
            // values.
            g_servidor = pStServidor;
            g_baseDatos = pStBaseDatos;

            // Replaces the channel used by every operation; all later calls go through this
            // instance. The previous channel is aborted, so its connection is released.
            if (com != null) { ((IClientChannel)com).Abort(); }
            com = new ServiceWrapper<IKBeAutraWCF>(pStServidor, pStBaseDatos).Channel;
            ((IClientChannel)com).Faulted += OnChannelFaulted;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Acepta delta de cambios del cliente y actualiza la base de datos
        /// </summary>
        /// <param name="ProviderName">Nombre del Proveedor</param>
        /// <param name="Delta">DataSet con los vambios del cliente</param>
        /// <param name="MaxErrors">Número máximo de errores</param>
        /// <param name="ErrorCount">Parámetro retorna número de errores en los cambios</param>
        /// <param name="OwnerData">Información adicional que el cliente puede enviar</param>
        /// <returns>Arreglo de objetos no aplicados en el servidor</returns>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // Every service call below uses the same catch order. FaultException derives from
            // CommunicationException, so it must be caught first. Otherwise a server-side error
            // would be treated as a lost connection and would trigger a reconnect and a second
            // call.
            object resultado;
            try
            {
                resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // COM variants cannot carry a null object, so a null result goes back to the
                // client as DBNull.Value.
                if (resultado == null) { return DBNull.Value; }
                else { return resultado; }
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                // One reconnect and one retry only. If the retried call fails, its WCF exception
                // leaves the catch block as is. The sibling catch clauses do not wrap it as a
                // COMException.
                InicializaServer();

                resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (resultado == null) { return DBNull.Value; }
                else { return resultado; }
            }
            catch (TimeoutException te)
            {
                // TimeoutException does not derive from CommunicationException, so it needs its
                // own catch. The server may still apply or have applied the delta, so it is not
                // sent again: the caller gets the error with no reconnect, as in AS_Execute.
                throw new COMException(te.GetType().FullName + this.MensajeInactividad);
            }
            catch (Exception ex)
            {
                // The exception type name is joined to the message with no separator, e.g.
                // "System.InvalidCastExceptionSpecified cast...".
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Obtiene registros solicitados por el cliente
        /// En el servidor se traen Count + 1 registros
        /// </summary>
        /// <param name="ProviderName">Nombre del Proveedor</param>
        /// <param name="Count">Número de registros enviados</param>
        /// <param name="RecsOut">Parámetro retorna registros utilizados</param>
        /// <param name="Options">GetRecords^Options enumerado</param>
        /// <param name="CommandText">Comando SQL</param>
        /// <param name="Params">Parámetros</param>
        /// <param name="OwnerData">Información adicional que el cliente puede enviar</param>
        /// <returns>DataSet</returns>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null string from COM becomes empty before it is passed to the service.
            if (CommandText == null) { CommandText = ""; }
            // DBNull becomes "" and is then wrapped below as a one-element array {""}.
            if (Params is DBNull) { Params = ""; }

            object[] _Params;

            object resultado;

            // The WCF contract takes object[]. Any scalar (string, number, null) is wrapped in a
            // one-element array, e.g. 5 becomes {5}.
            if (Params is object[]) { _Params = (object[])Params; }
            else
            {
                _Params = new object[1];
                _Params[0] = Params;
            }

            try
            {
                // Params is the COM ref parameter, so the parameters the server returns in _Params
                // are never copied back to the caller.
                resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref _Params, ref OwnerData);

                // Para casos en los que Params es utilizado de forma inadecuada
                // String, Nothing, Integer, Double
                Params = "";
                return resultado;
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                // The retry reuses _Params as built above; a failed call does not assign ref or
                // out values.
                resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref _Params, ref OwnerData);

                Params = "";
                return resultado;
            }
            catch (TimeoutException)
            {
                InicializaServer();

                resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref _Params, ref OwnerData);

                Params = "";
                return resultado;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Devuelve un DataSet que contiene una lista de objetos exportados por el servidor
        /// </summary>
        /// <param name="ProviderName">Nombre del Proveedor</param>
        /// <param name="Data">Datos devueltos que pasan al cliente</param>
        /// <returns>DataSet de objetos expuestos por el servidor</returns>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            // Data must be DBNull or an object[]. Any other value fails the cast before the try
            // block, so it reaches COM as an InvalidCastException and not as a COMException.
            object[] _Data;

            if (!(Data is DBNull))
            { _Data = (object[])Data; }
            else
            {
                _Data = new Object[1];
                // DBNull is sent as {""}, because the contract needs a non-empty array here.
                _Data[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, _Data);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                // Only a lost connection is retried here; a timeout goes back to the caller as an
                // error with no reconnect.
                InicializaServer();

                return com.AS_DataRequest(ProviderName, _Data);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + this.MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Devuelve una lista de los proveedores exportados por el servidor
        /// </summary>
        /// <returns>Arrelgo de cadenas</returns>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                // Reconnect and retry once, as in AS_DataRequest. A timeout is not retried.
                InicializaServer();

                return com.AS_GetProviderNames();
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + this.MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Devuelve los parámetros que describen en lenguaje DDL a las tablas del cliente
        /// </summary>
        /// <param name="ProviderName">Nombre del Proveedor</param>
        /// <param name="OwnerData">Información adicional que el cliente puede enviar</param>
        /// <returns>Arreglo de parámetros del proveedor</returns>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                // The retry sends the same OwnerData; a failed call leaves the ref value
                // unchanged.
                InicializaServer();

                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + this.MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Devuelve un parámetro enviado por el cliente
        /// </summary>
        /// <param name="ProviderName">Nombre del Proveedor</param>
        /// <param name="Row">Fila del cliente con cambios</param>
        /// <param name="RequestType">Tipo de solicitud [Requestype^Param]</param>
        /// <param name="OwnerData">Información adicional que el cliente puede enviar</param>
        /// <returns>Parámetros enviados por el cliente</returns>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                // Row is passed through unchanged. There is no DBNull or array conversion here,
                // unlike AS_DataRequest.
                InicializaServer();

                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + this.MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Ejecuta un comando SQL en la base de datos
        /// </summary>
        /// <param name="ProviderName">Nombre del Proveedor</param>
        /// <param name="CommandText">Comando SQL</param>
        /// <param name="Params">Parámetros del comando SQL</param>
        /// <param name="OwnerData">Información adicional que el cliente puede enviar</param>
        public void AS_Execute(string ProviderName, string CommandText, ref Object Params, ref Object OwnerData)
        {
            // Unlike the read operations, this call never reconnects or retries. Any failure goes
            // back to the caller as a COMException.
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                // No inicializa la conexión
                throw new COMException(ce.Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + this.MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        ///<summary>
        /// Realiza la validación del login del usuario
        ///</summary>
        /// <param name="p_data_in">Arreglo de entrada</param>
		/// <param name="p_data_out">Arreglo de salida</param>
		/// <param name="p_txtError">Retorna si validación int = 1, descripción de error string</param>
        /// <returns>Retorna resultado de la validación de login</returns>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast and before the call, so the next reconnect replays this
                // input even if this login fails.
                g_data_in = p_data_in;

                // p_data_in must be an object[]. Anything else, DBNull included, throws here and
                // is rethrown as a COMException with only the message.
                object[] pStData_in = (object[])p_data_in;

                object[] pStData_out;
                int resultado = com.ProgramLogin(pStData_in, out pStData_out, out p_txtError);

                p_data_out = pStData_out;

                return resultado;
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                // Connection failures are returned, not thrown: data out is 0, the message goes in
                // p_txtError, and the result is 0. InicializaServer relies on this and treats only
                // 1 as a failure.
                p_data_out = 0;
                p_txtError = ce.Message;
                return 0;
            }
            catch (TimeoutException te)
            {
                p_data_out = 0;
                p_txtError = te.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// Procedimiento genérico para pasar datos que solo provocan regreso de objetos
        /// </summary>
        /// <param name="pDataIN">Parámetros utilizados para el query</param>
		/// <param name="pDataOUT">Parámetros resultado del query</param>
        /// <returns>int, Parámetro de Retorno</returns>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pStDataIN;

            // DBNull is sent as {""}. Any other non-array value fails the cast below, outside the
            // try block.
            if (pDataIN is DBNull) 
            { 
                pStDataIN = new object[1];
                pStDataIN[0] = "";
            }
            else { pStDataIN = (object[])pDataIN; }

            try
            {
                object[] pStDataOUT;

                int resultado = com.Generic(pStDataIN, out pStDataOUT);

                pDataOUT = pStDataOUT;

                return resultado;
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                // No reconnect here. The caller gets the type name followed directly by the fixed
                // timeout text, and the original message is dropped.
                throw new COMException(ce.GetType().FullName + this.MensajeInactividad);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + this.MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Hereda de la interfaz IKBeAutra
        /// </summary>
        /// <returns>DateTime, Parámetro de Retorno</returns>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                // Two spaces separate the type name and the text in this method and the ones after
                // it, unlike the methods above.
                throw new COMException(ce.GetType().FullName + "  " + this.MensajeInactividad);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + this.MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        ///<summary>
        /// Proceso que inserta sesion a la base de datos
        ///</summary>
        /// <param name="pStCodProg">Código del programa</param>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        ///<summary>
        /// Retorna las vistas del programa en un arreglo (consulta a la base de datos)
        ///</summary>
        ///<param name="pArrPrograma">Arreglo con datos del programa</param>
		///<param name="pStParams">Parámetros del programa</param>
		///<param name="pStTipUsua">Tipo de usuario del programa</param>
		///<param name="pStCodUsua">Código del usuario que ingresa al programa</param>
		///<param name="pDataOUT">Arreglo con información retornada</param>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try block, so a value that is not an array comes back as
                // a COMException naming InvalidCastException.
                object[] pStArrPrograma = (object[])pArrPrograma;

                object[] pStDataOUT;

                com.BuscarPathProgramaArreglo(pStArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pStDataOUT);

                pDataOUT = pStDataOUT;
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        ///<summary>
        /// Ejecución de proceso Marcar Trabajador Procesado
        ///</summary>
        ///<param name="pDataIN">Datos del trabajador</param>
        ///<return>int, Parámetro de Retorno</return>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // pDataIN must be an object[]. DBNull is not converted here, unlike in Generic.
                object[] pStDataIN = (object[])pDataIN;

                return com.GenerarRMT(pStDataIN);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        ///<summary>
        /// Asigna Empresa con la que está trabajando el sistema a valor que envía la persona que dispara el proceso del Visor de Periodos
        ///</summary>
        ///<param name="pDataIN">Datos descriptores de la empresa a la que pertenece el período</param>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // Same object[] precondition as GenerarRMT. There is no reconnect on a lost
                // connection.
                object[] pStDataIN = (object[])pDataIN;

                com.AsignaEmpresa(pStDataIN);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        ///<summary>
        /// Ejecución de un select a la base de datos
        ///</summary>
        ///<param name="pDataIN">Parámetros utilizados para el select</param>
		///<param name="pDataOUT">Parámetros resultados del select</param>
		///<param name="pStError">Msg de Error desde el servidor donde se ejecuta la función</param>
        ///<return>int, Parámetro de Retorno</return>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] pStDataIN;
            object[] pStDataOUT;
            int resultado;

            try
            {
                // The cast is inside the try block, so a bad pDataIN becomes a COMException
                // through the last catch and is not retried.
                pStDataIN = (object[])pDataIN;
                resultado = com.EjecutarSQL(pStDataIN, out pStDataOUT, out pStError);

                pDataOUT = pStDataOUT;
                return resultado;
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                // Reconnect and log in again, then run the query once more. The input is cast
                // again because the compiler does not count the cast in the try block as done.
                InicializaServer();

                pStDataIN = (object[])pDataIN;
                // If this retry fails, the exception propagates unwrapped.
                resultado = com.EjecutarSQL(pStDataIN, out pStDataOUT, out pStError);

                pDataOUT = pStDataOUT;
                return resultado;
            }
            catch (TimeoutException)
            {
                // Timeouts get the same single reconnect and retry as a lost connection.
                InicializaServer();

                pStDataIN = (object[])pDataIN;
                resultado = com.EjecutarSQL(pStDataIN, out pStDataOUT, out pStError);

                pDataOUT = pStDataOUT;
                return resultado;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Closes the WCF channel. The proxy implements IClientChannel, so the casts succeed.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // Close on a faulted channel throws CommunicationObjectFaultedException, so a
                // faulted channel is aborted instead. Abort drops the connection without the close
                // handshake; it also releases a channel whose Close fails.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    try { ((IClientChannel)com).Close(); }
                    catch (CommunicationException) { ((IClientChannel)com).Abort(); }
                    catch (TimeoutException) { ((IClientChannel)com).Abort(); }
                }
            }
        }
    }
}
