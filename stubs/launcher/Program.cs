// Stand-in for the application (a desktop program that isn't here): it only says that it started.
using System;

class Program
{
    static void Main()
    {
        Console.WriteLine("The application started.");
    }
}
