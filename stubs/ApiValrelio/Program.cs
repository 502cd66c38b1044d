// Stand-in del servidor de VALRELIO: escucha en http://localhost:5080 (o en lo que diga --urls).
using ApiValrelio;

ServidorApi.Crear(args, new Datos()).Run();
