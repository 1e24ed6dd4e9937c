/*
 * Applies the arguments after the ProgId strictly in order, so a property set before a method call
 * is seen by that call. Any exception stops the rest and makes the exit code 1, and afterwards,
 * error or not, the public properties of the created object are printed.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace ExemploVFP
{
    /// <summary>
    /// Faz a parte do programa Visual FoxPro: cria a classe pelo ProgId, define propriedades e chama metodos.
    /// Uso: ExemploVFP ProgId [Propriedade=valor]... [Metodo(arg,arg)]...
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            object objeto = null;
            int codigo = 0;
            try
            {
                // Searches every type in the assemblies that hold Video and Email and takes the
                // first whose ProgId equals args[0] exactly; with no arguments args[0] throws,
                // which the catch turns into exit code 1 with nothing listed.
                var tipo = new[] { typeof(Renberen.FC.Lib.Video), typeof(Renberen.Tools.VFP.Email) }
                    .SelectMany(t => t.Assembly.GetTypes())
                    .FirstOrDefault(t => t.GetCustomAttribute<ProgIdAttribute>()?.Value == args[0])
                    ?? throw new ArgumentException("ProgId desconhecido: " + args[0]);
                objeto = Activator.CreateInstance(tipo);

                foreach (var argumento in args.Skip(1))
                {
                    // The whole argument must be a word followed by parentheses, and Singleline
                    // lets the text inside span lines. Example: "Enviar()" gives method Enviar and
                    // empty argument text.
                    var chamada = Regex.Match(argumento, @"^(\w+)\((.*)\)$", RegexOptions.Singleline);
                    if (chamada.Success)
                    {
                        var metodo = tipo.GetMethod(chamada.Groups[1].Value);
                        // Values cannot contain commas. "Enviar()" splits into one empty string,
                        // unused when the method has no parameters; extra values are ignored and
                        // too few throw.
                        var valores = chamada.Groups[2].Value.Split(',');
                        var parametros = metodo.GetParameters()
                            .Select((p, i) => Convert.ChangeType(valores[i], p.ParameterType)).ToArray();
                        var retorno = metodo.Invoke(objeto, parametros);
                        if (metodo.ReturnType != typeof(void))
                            Console.WriteLine($"{metodo.Name}() = {retorno}");
                    }
                    else
                    {
                        // Only the first '=' splits, so "Corpo=a=b" sets Corpo to "a=b"; an
                        // argument without '=' throws at partes[1].
                        var partes = argumento.Split(new[] { '=' }, 2);
                        var propriedade = tipo.GetProperty(partes[0]);
                        propriedade.SetValue(objeto, Convert.ChangeType(partes[1], propriedade.PropertyType));
                    }
                }
            }
            catch (Exception exc)
            {
                // Exceptions thrown inside an invoked method or setter come wrapped in
                // TargetInvocationException, so its inner message is the one shown.
                Console.WriteLine((exc as TargetInvocationException)?.InnerException.Message ?? exc.Message);
                codigo = 1;
            }

            // Also runs after a failure, showing the state reached before the error; objeto stays
            // null when the failure came before or during creation.
            foreach (var propriedade in objeto?.GetType().GetProperties() ?? new PropertyInfo[0])
                Console.WriteLine($"{propriedade.Name} = {propriedade.GetValue(objeto)}");
            return codigo;
        }
    }
}
