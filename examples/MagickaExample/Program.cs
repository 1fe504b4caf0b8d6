using System;
using AlviVik.Magicka;

// A short tour of AlviVik.Magicka: a value model seen through a translator, a string parsed into
// a vector, and an object written to XML and read back.
public class Program
{
    public class Hero
    {
        public string Name;
        public int Level;
    }

    static void Main()
    {
        var level = new ValueModel<int>(1);
        var levelText = new StringToIntTranslator { Model = level };
        levelText.ValueChanged += (oldValue, newValue) => Console.WriteLine("level text: " + oldValue + " -> " + newValue);
        level.Value = 2;
        levelText.Value = "3";
        Console.WriteLine("level model: " + level.Value);

        Converters.Startup();
        var position = Converters.ConvertFromString<MDX.Vector3>("1, 2.5, 3");
        var area = new MDX.Rectangle { Width = 2, Height = 3 };
        Console.WriteLine("position inside area: " + VectorMathBase.RectangleContains(ref area, ref position));

        var xml = Serializer<Hero>.GetXml(new Hero { Name = "Ann", Level = level.Value });
        Console.WriteLine(xml);
        Console.WriteLine("read back: " + Serializer<Hero>.GetFromXml(xml).Name);
    }
}
