/*
 * xUnit tests that drive Wrapper against its own temporary data source. xUnit builds a new
 * instance for each test, so each test gets its own GUID-named file. The constructor only
 * configures the connection, each test opens it with InicializarConexao, and Dispose closes it and
 * deletes the file. Templates are ASCII bytes of short strings, and the assertions check return
 * codes, UltimoErro messages and the stored state after reopening.
 */
using System;
using System.IO;
using System.Text;
using SupremaWrapper;
using Xunit;

namespace SupremaWrapper.Tests
{
    public class WrapperTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID per instance keeps tests from seeing each other's enrolled templates.
        /// </summary>
        private readonly string arquivo = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".xml");
        private readonly ISupremaWrapper wrapper = new Wrapper();

        public WrapperTests()
        {
            wrapper.ConfigurarConexao("Data Source=" + arquivo, 5000);
        }

        public void Dispose()
        {
            wrapper.fecharConexao();
            File.Delete(arquivo);
        }

        private static byte[] Digital(string texto)
        {
            return Encoding.ASCII.GetBytes(texto);
        }

        /// <summary>
        /// The finger index is always 1, and the sizes come from the string lengths, which equal
        /// the byte counts for these ASCII strings.
        /// </summary>
        private int Cadastrar(string userId, string digital, string digital2)
        {
            return wrapper.CadastrarDigital(userId, 1, Digital(digital), digital.Length, Digital(digital2), digital2.Length);
        }

        [Fact]
        public void AbreEFechaConexao()
        {
            Assert.Equal(0, wrapper.InicializarConexao());
            Assert.Equal(0, wrapper.fecharConexao());

            // An OLE DB string without a Data Source is expected to fail with -1 and a connection
            // error. After reconfiguring, the test expects DigitalJaCadastrada to give 0 for an
            // unknown code without calling InicializarConexao again.
            wrapper.ConfigurarConexao("Provider=Microsoft.Jet.OLEDB.4.0;", 5000);
            Assert.Equal(-1, wrapper.InicializarConexao());
            Assert.StartsWith("Erro ao conectar ao banco de dados", wrapper.UltimoErro());

            wrapper.ConfigurarConexao("Data Source=" + arquivo, 5000);
            Assert.Equal(0, wrapper.DigitalJaCadastrada(7));
        }

        [Fact]
        public void CadastraEAtualizaDigital()
        {
            Assert.Equal(0, wrapper.InicializarConexao());
            Assert.Equal(0, Cadastrar("7", "digital-7a", "digital-7b"));
            Assert.Equal(0, Cadastrar("8", "digital-8a", "digital-8b"));

            // Closing and reopening checks that enrolled users outlive the connection, not just
            // the in-memory state.
            wrapper.fecharConexao();
            Assert.Equal(0, wrapper.InicializarConexao());
            Assert.Equal(1, wrapper.DigitalJaCadastrada(7));
            Assert.Equal(1, wrapper.DigitalJaCadastrada(8));
            Assert.Equal(0, wrapper.DigitalJaCadastrada(9));

            // Enrolling user 7 again is expected to succeed rather than fail as a duplicate, and
            // templateNum is expected to be 4: two templates each for users 7 and 8.
            Assert.Equal(0, Cadastrar("7", "outra-7a", "outra-7b"));
            Assert.Equal(4, Propriedades.templateNum);

            // An empty user id is expected to be rejected with -1 and an invalid-parameters
            // message.
            Assert.Equal(-1, Cadastrar("", "digital-xa", "digital-xb"));
            Assert.Contains("parâmetros inválidos", wrapper.UltimoErro());
        }

        [Fact]
        public void IdentificaDigital()
        {
            Assert.Equal(0, wrapper.InicializarConexao());
            // With nothing enrolled, identification gives -1 and an error, as opposed to 0 for a
            // template that is simply not found.
            Assert.Equal(-1, wrapper.IdentificarDigital(Digital("digital-7a")));
            Assert.Equal("Não há templates para identificação", wrapper.UltimoErro());

            // Each user's first and second template is expected to identify that user by its
            // numeric id.
            Cadastrar("7", "digital-7a", "digital-7bb");
            Cadastrar("8", "digital-8a", "digital-8bb");
            Assert.Equal(7, wrapper.IdentificarDigital(Digital("digital-7a")));
            Assert.Equal(7, wrapper.IdentificarDigital(Digital("digital-7bb")));
            Assert.Equal(8, wrapper.IdentificarDigital(Digital("digital-8a")));
            Assert.Equal(8, wrapper.IdentificarDigital(Digital("digital-8bb")));

            // An unknown template gives 0, while an empty probe gives -1 with the matcher's
            // invalid-parameters message.
            Assert.Equal(0, wrapper.IdentificarDigital(Digital("digital-9a")));
            Assert.Equal("Digital não encontrada", wrapper.UltimoErro());
            Assert.Equal(-1, wrapper.IdentificarDigital(new byte[0]));
            Assert.Equal("Erro ao executar IdentifyMT - parâmetros inválidos", wrapper.UltimoErro());

            // Once user 7 is deleted, its template is no longer identified.
            wrapper.ExcluirDigital("7");
            Assert.Equal(0, wrapper.IdentificarDigital(Digital("digital-7a")));
        }

        [Fact]
        public void ExcluiDigital()
        {
            Assert.Equal(0, wrapper.InicializarConexao());
            Cadastrar("7", "digital-7a", "digital-7b");
            Cadastrar("8", "digital-8a", "digital-8b");

            Assert.Equal(0, wrapper.ExcluirDigital("7"));
            Assert.Equal(0, wrapper.DigitalJaCadastrada(7));
            Assert.Equal(1, wrapper.DigitalJaCadastrada(8));
        }

        [Fact]
        public void RegistraLogSemSenha()
        {
            string log = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".log");
            wrapper.ConfigurarConexao("Data Source=" + arquivo + ";Password=segredo", 5000);
            wrapper.HabilitarLog(1, log);
            wrapper.InicializarConexao();
            // This call comes before the log is read. The test then expects the connection string
            // to appear with the password shown as *** and the secret itself absent.
            wrapper.HabilitarLog(0, "");

            string texto = File.ReadAllText(log);
            File.Delete(log);
            Assert.Contains("inicializar conexao", texto);
            Assert.Contains("Password=***", texto);
            Assert.DoesNotContain("segredo", texto);
        }
    }
}
