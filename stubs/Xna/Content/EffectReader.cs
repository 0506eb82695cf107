// Stand-in for XNA 3.1's effect compiler: takes an .fx file's top-level declarations as parameters and its technique blocks; compiles nothing.
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
    static class EffectReader
    {
        /// <summary>[uniform|shared|extern|const] type name [array] [: semantic] [= ...]</summary>
        static readonly Regex Declaration = new Regex(
            @"^\s*(?:(?:uniform|shared|extern|const)\s+)*\w+\s+(\w+)\s*(?:\[[^\]]*\]\s*)?(?::\s*[\w()]+\s*)?(?:=|$)");

        public static Effect Read(GraphicsDevice device, string source)
        {
            // Preprocessor lines such as #include are deleted, not expanded, so declarations in
            // included files are missed; XNA's effect compiler expands them.
            source = Regex.Replace(source, @"/\*[\s\S]*?\*/|//.*|#.*", "");

            // Outside any braces; a block such as a function body is left as "{}".
            var top = new StringBuilder();
            int depth = 0;
            foreach (char c in source)
            {
                if (c == '}')
                    depth--;
                if (depth == 0)
                    top.Append(c);
                if (c == '{')
                    depth++;
            }
            var parameters = new List<EffectParameter>();
            string declarations = Regex.Replace(top.ToString(), "<[^<>]*>", "");
            foreach (string statement in declarations.Split(';', '}'))
            {
                Match m = Declaration.Match(statement);
                if (m.Success)
                    parameters.Add(new EffectParameter(m.Groups[1].Value));
            }

            var techniques = new List<EffectTechnique>();
            foreach (Match t in Regex.Matches(source, @"\btechnique\w*\s+(\w+)[^{]*\{", RegexOptions.IgnoreCase))
            {
                int end = t.Index + t.Length;
                for (depth = 1; depth > 0; end++)
                    depth += source[end] == '{' ? 1 : source[end] == '}' ? -1 : 0;
                var passes = new List<EffectPass>();
                string body = source.Substring(t.Index + t.Length, end - t.Index - t.Length);
                foreach (Match p in Regex.Matches(body, @"\bpass\s+(\w+)", RegexOptions.IgnoreCase))
                    passes.Add(new EffectPass(p.Groups[1].Value));
                techniques.Add(new EffectTechnique(t.Groups[1].Value, passes));
            }
            return new Effect(device, parameters, techniques);
        }
    }
}
