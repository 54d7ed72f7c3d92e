/*
 * Contract that takes a username and password and asynchronously returns an InfoLogin.
 */
using System.Threading.Tasks;
using DordeNex.Class;

namespace DordeNex.Repo
{
    public  interface IuserLogin
    {
       Task<InfoLogin> Login(string Username , string Password);
    }
}
