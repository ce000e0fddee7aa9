/*
 * Command-line example that turns the arguments into one deferred wrapper call, then sets up the
 * wrapper's connection and log, opens the connection, runs the call, prints its return value and
 * the wrapper's last error, and closes the connection. LerComando reads any template files before
 * the connection is configured, so a missing file throws before any connection is made.
 */
using System;
using System.IO;
using SupremaWrapper;

namespace Exemplo
{
    public static class Programa
    {
        public static int Main(string[] args)
        {
            ISupremaWrapper wrapper = new Wrapper();
            // Null means the argument count or subcommand did not fit, or a number failed to
            // parse; every accepted form has at least four arguments, so args[0] and args[1] below
            // are always present.
            Func<int> comando = LerComando(wrapper, args);
            if (comando == null)
            {
                Console.WriteLine("uso: Exemplo <conexão> <arquivo de log> cadastrar <userId> <dedo> <arquivo digital 1> <arquivo digital 2>"
                    + " | identificar <arquivo digital> | existe <codigo> | excluir <userId>");
                return 1;
            }

            wrapper.ConfigurarConexao(args[0], 5000);
            wrapper.HabilitarLog(1, args[1]);
            wrapper.InicializarConexao();

            int retorno = comando();
            Console.WriteLine("retorno = " + retorno.ToString());
            Console.WriteLine("último erro = " + wrapper.UltimoErro());

            wrapper.fecharConexao();
            // The exit code is 0 whatever the command returned; only a usage error gives 1.
            return 0;
        }

        private static Func<int> LerComando(ISupremaWrapper wrapper, string[] args)
        {
            int numero;
            // For cadastrar, args[4] is the finger number, and each template file is passed whole,
            // with its full byte length.
            if (args.Length == 7 && args[2] == "cadastrar" && int.TryParse(args[4], out numero))
            {
                byte[] digital = File.ReadAllBytes(args[5]);
                byte[] digital2 = File.ReadAllBytes(args[6]);
                return () => wrapper.CadastrarDigital(args[3], numero, digital, digital.Length, digital2, digital2.Length);
            }

            if (args.Length == 4 && args[2] == "identificar")
            {
                byte[] digital = File.ReadAllBytes(args[3]);
                return () => wrapper.IdentificarDigital(digital);
            }

            if (args.Length == 4 && args[2] == "existe" && int.TryParse(args[3], out numero))
                return () => wrapper.DigitalJaCadastrada(numero);

            if (args.Length == 4 && args[2] == "excluir")
                return () => wrapper.ExcluirDigital(args[3]);

            return null;
        }
    }
}
