namespace KBeAutraBD
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Interfaz que expone los métodos de la clase
    /// </summary>
    [GuidAttribute("7B15AC31-BBAD-4E4A-9DD5-AC89DA5B4E81")]
    [ComVisible(true)]
    public interface IKBeAutra
    {
        ///<summary>
        /// Parámetros de conexión y creación de instancia del servidor
        ///</summary>
        ///<param name="pStServidor">Servidor</param>
        ///<param name="pStBaseDatos">Base de Datos</param>
        void Set_Appserver(string pStServidor, string pStBaseDatos);

        ///<summary>
        /// Realiza la validación del login del usuario
        ///</summary>
        ///<param name="p_data_in">Arreglo de entrada</param>
        ///<param name="p_data_out">Arreglo de salida</param>
        ///<param name="p_txtError">Retorna si validación int = 1, descripción de error string</param>
        ///<return> int :  Retorna resultado de la validación de login</return>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        ///<summary>
        /// Procedimiento genérico para pasar datos que solo provocan regreso de objetos
        ///</summary>
        /// <param name="pDataIN">Parámetros utilizados para el query</param>
		/// <param name="pDataOUT">Parámetros resultado del query</param>
        ///<return> int, Parámetro de Retorno</return>
        int Generic(object pDataIN, out object pDataOUT);

        /// <summary>
        /// Hereda de la interfaz IKBeAutra
        /// </summary>
        /// <returns>DateTime, Parámetro de Retorno</returns>
        DateTime BuscarFechaServidor();

        ///<summary>
        /// Proceso que inserta sesion a la base de datos
        ///</summary>
        /// <param name="pStCodProg">Código del programa</param>
        void ActualizarSalidas(string pStCodProg);

        ///<summary>
        /// Retorna las vistas del programa en un arreglo (consulta a la base de datos)
        ///</summary>
        ///<param name="pArrPrograma">Arreglo con datos del programa</param>
		///<param name="pStParams">Parámetros del programa</param>
		///<param name="pStTipUsua">Tipo de usuario del programa</param>
		///<param name="pStCodUsua">Código del usuario que ingresa al programa</param>
		///<param name="pDataOUT">Arreglo con información retornada</param>
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        ///<summary>
        /// Ejecución de proceso Marcar Trabajador Procesado
        ///</summary>
        /// <param name="pDataIN">Datos del trabajador</param>
        ///<return>int, Parámetro de Retorno</return>
        int GenerarRMT(object pDataIN);
        
        ///<summary>
        /// Asigna Empresa con la que está trabajando el sistema a valor que envía la persona que dispara el proceso del Visor de Periodos
        ///</summary>
        ///<param name="pDataIN">Datos descriptores de la empresa a la que pertenece el período</param>
        void AsignaEmpresa(object pDataIN);

        ///<summary>
        /// Ejecución de un select a la base de datos
        ///</summary>
        ///<param name="pDataIN">Parámetros utilizados para el select</param>
		///<param name="pDataOUT">Parámetros resultados del select</param>
		///<param name="pStError">Msg de Error desde el servidor donde se ejecuta la función</param>
        ///<return>int, Parámetro de Retorno</return>
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

    }
}
