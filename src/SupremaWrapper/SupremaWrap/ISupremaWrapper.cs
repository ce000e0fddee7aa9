/*
 * Defines the COM contract that Wrapper implements. It gives COM callers a fixed interface
 * identity and fixed dispatch numbers for enrollment, identification, lookup, removal, connection
 * control and error reporting.
 */
using System;
using System.Runtime.InteropServices;

namespace SupremaWrapper
{
    [Guid("5B407453-1FCD-4E12-BEEC-EE4633BEDDA4")]
    public interface ISupremaWrapper
    {
        /// <summary>
        /// Late-bound callers invoke members by these DispId numbers, so the numbers must stay
        /// stable.
        /// </summary>
        [DispId(1)]
        void ConfigurarConexao(string connectionString, int timeOutIdentificacaoEmMilisegundos);

        [DispId(2)]
        void HabilitarLog(int habilitar, string localLog);

        [DispId(3)]
        int InicializarConexao();

        [DispId(4)]
        int CadastrarDigital(string userId, int fingerIndex, byte[] digital, int digitalLength, byte[] digital2, int digitalLength2);

        [DispId(5)]
        int IdentificarDigital(byte[] digital);

        [DispId(6)]
        int DigitalJaCadastrada(int codigo);

        [DispId(7)]
        int ExcluirDigital(string userId);

        [DispId(8)]
        int fecharConexao();

        [DispId(9)]
        string UltimoErro();
    }
}
