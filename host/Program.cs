namespace GameHost { static class Program { static void Main(string[] args) { } } }
