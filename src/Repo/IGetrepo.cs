/*
 * Contract for an asynchronous lookup that returns a GetInfo for an integer id.
 */
using System.Threading.Tasks;
using DordeNex.Class;

namespace DordeNex.Repo;

public interface IGetrepo
{
	Task<GetInfo> Getrepo(int id);
}
