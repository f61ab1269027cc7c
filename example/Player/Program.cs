/*
 * Runs the game from a script of text commands. Main sets up the settings file and the scene
 * builder, loads the boot scene, then hands each input line to Run until input ends, and finally
 * saves the preferences. Run dispatches on the first word. The click and stage commands act on the
 * stage of the overlay camera behaviour that the boot scene creates. The send command goes through
 * reflection in Send, where Parse turns each text argument into its parameter's type.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using pumpkin.display;

/// <summary>
/// The start: plays the engine's part for the game's scripts. It boots the game, then reads one
/// command a line on standard input (see README.md); its first argument names the settings file.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        Engine.Reset(args.Length > 0 ? args[0] : "playerprefs.txt");
        // Set before the first LoadScene so that the boot scene, like every later one, is built by
        // Scenes.Build.
        Engine.SceneBuilder = Scenes.Build;
        Engine.LoadScene(Scenes.BOOT);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // Text after a '#' is a comment; a blank or comment-only line yields no words and is
            // skipped without an echo.
            line = line.Split('#')[0].Trim();
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            // Each command is echoed in its cleaned form before any output it causes.
            Console.WriteLine("> " + line);
            try
            {
                Run(words);
            }
            catch (Exception e)
            {
                // A failing command only prints its exception type and message, and the loop goes
                // on with the next line.
                Console.WriteLine("[error] " + e.GetType().Name + ": " + e.Message);
            }
        }
        // Preferences changed by the commands are written once input ends; the exit code is 0 even
        // after errors.
        PlayerPrefs.Save();
        return 0;
    }

    static void Run(string[] words)
    {
        // The arguments rejoined with single spaces, so "load Credits Menu" reaches a scene name
        // that has a space, and runs of spaces collapse to one.
        string rest = string.Join(" ", words.Skip(1));
        switch (words[0])
        {
            case "frames":
                Engine.Frames(int.Parse(words[1], CultureInfo.InvariantCulture));
                break;
            case "click":
                // Click returns null when the click went through, or else a message, which is
                // printed.
                string refused = Stage().Click(rest);
                if (refused != null) Console.WriteLine(refused);
                break;
            case "mouse":
                Engine.Mouse(words[1], Parse<float>(words[2]), Parse<float>(words[3]));
                break;
            case "send":
                Send(words[1], words[2], words.Skip(3).ToArray());
                break;
            case "load":
                Engine.LoadScene(rest);
                break;
            case "stage":
                foreach (string item in Stage().Dump()) Console.WriteLine(item);
                break;
            case "prefs":
                foreach (var pair in PlayerPrefs.All()) Console.WriteLine(pair.Key + " = " + pair.Value);
                break;
            default:
                Console.WriteLine("commands: frames N | click PATH | mouse down|move|up X Y | send OBJECT MEMBER [ARG...] | load SCENE | stage | prefs");
                break;
        }
    }

    static Stage Stage()
    {
        // The stage belongs to the overlay camera behaviour that the boot scene adds to SwfCamera.
        return MovieClipOverlayCameraBehaviour.instance.stage;
    }

    static T Parse<T>(string text)
    {
        return (T)Parse(text, typeof(T));
    }

    static object Parse(string text, Type type)
    {
        if (type == typeof(Vector3))
        {
            // A Vector3 is written x,y,z without spaces, and each part is parsed as a float:
            // "14,6,0" becomes (14, 6, 0).
            float[] xyz = text.Split(',').Select(Parse<float>).ToArray();
            return new Vector3(xyz[0], xyz[1], xyz[2]);
        }
        // Other types go through Convert with the invariant culture, so "0.5" reads as one half
        // under any locale.
        return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The gameplay's and the host's calls: MEMBER is a method, field or property of a script on the
    /// active scene object OBJECT, or a static one of the game's class OBJECT, reached through a
    /// dotted path. A method with one argument or none on a scene object goes through SendMessage, any
    /// other only when public; a public field or property is set to ARG; any is printed without ARG.
    /// </summary>
    static void Send(string target, string memberPath, string[] args)
    {
        // Non-public members are found too, so the checks below can report them as not public
        // rather than missing.
        const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        string[] path = memberPath.Split('.');
        GameObject go = GameObject.Find(target);
        object owner = null;
        // The class lookup by name in the game's assembly; an active object of the same name takes
        // precedence just below.
        Type type = typeof(Game).Assembly.GetType(target);
        if (go != null)
        {
            // The first script on the object that has a member named like the path's first segment
            // supplies both the owner and the type.
            Component script = Engine.Components(go).FirstOrDefault(c => c.GetType().GetMember(path[0], all).Length > 0);
            if (script == null) throw new MissingMemberException(target + " has no script with " + path[0]);
            owner = script;
            type = script.GetType();
        }
        if (type == null) throw new ArgumentException("no active object or class " + target);
        // Each segment but the last is read as a field or property of the current owner, and the
        // next lookup uses the runtime type of that value.
        foreach (string name in path.Take(path.Length - 1))
        {
            MemberInfo member = type.GetMember(name, all)[0];
            owner = member is FieldInfo f ? f.GetValue(owner) : ((PropertyInfo)member).GetValue(owner);
            type = owner.GetType();
        }
        string last = path[path.Length - 1];
        // A method fits when the argument count lies between its required and its total
        // parameters: for (int a, int b = 2), one or two arguments match. The first fitting
        // overload wins.
        MethodInfo method = type.GetMethods(all).FirstOrDefault(m => m.Name == last
            && m.GetParameters().Count(p => !p.IsOptional) <= args.Length && args.Length <= m.GetParameters().Length);
        if (method != null)
        {
            // Trailing parameters without an argument take their default values.
            object[] values = method.GetParameters().Select((p, i) => i < args.Length ? Parse(args[i], p.ParameterType) : p.DefaultValue).ToArray();
            // For a method with no parameters, FirstOrDefault of the empty array gives null as the
            // message argument.
            if (go != null && path.Length == 1 && values.Length <= 1) go.SendMessage(last, values.FirstOrDefault());
            else if (method.IsPublic) Engine.Invoke(method, method.IsStatic ? null : owner, values);
            else throw new MethodAccessException(last + " is not public");
        }
        else if (type.GetField(last, all) is FieldInfo field)
        {
            // "send Game currentLevel" reads a static field with a null owner and prints
            // "currentLevel = -1000" while no level is active.
            if (args.Length == 0) Console.WriteLine(memberPath + " = " + field.GetValue(owner));
            else if (field.IsPublic) field.SetValue(owner, Parse(args[0], field.FieldType));
            else throw new FieldAccessException(last + " is not public");
        }
        else if (type.GetProperty(last, all) is PropertyInfo property)
        {
            if (args.Length == 0) Console.WriteLine(memberPath + " = " + property.GetValue(owner));
            else if (property.SetMethod != null && property.SetMethod.IsPublic) property.SetValue(owner, Parse(args[0], property.PropertyType));
            else throw new MemberAccessException(last + " has no public setter");
        }
        else throw new MissingMemberException(type.Name + " has no " + last);
    }
}
