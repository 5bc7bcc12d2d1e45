// La parte del anfitrión COM (el cliente Delphi de Kactus): crea KNmPapsw, lo conecta, inicia sesión y lo usa.
// Uso: mono Cliente.exe servidor servicio usuario clave empresa
using System;
using KNmPapswBD;

namespace Cliente
{
    class Programa
    {
        /// <summary>
        /// Expects five arguments in the order of the usage line; fewer throw
        /// IndexOutOfRangeException.
        /// </summary>
        static int Main(string[] args)
        {
            KNmPapsw papsw = new KNmPapsw();
            papsw.Set_Appserver(args[0], args[1]);
            object datos;
            string error;
            // A nonzero result means login failed, and error then holds the message to show.
            if (papsw.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error) != 0)
            {
                Console.WriteLine(error);
                return 1;
            }
            papsw.AsignaEmpresa(new object[] { args[4] });
            Console.WriteLine(((object[])datos)[1] + ", fecha del servidor: " + papsw.BuscarFechaServidor());
            papsw.ActualizarSalidas("CLIENTE");
            papsw.Dispose();
            return 0;
        }
    }
}
