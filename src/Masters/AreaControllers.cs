/*
 * Routes six master-data tables to paths under api/masters. Each table gets a thin subclass of
 * MasterControllerBase whose constructor hands the injected master service to the base, and the
 * base supplies every action. Five of them reuse MasterDto, while period spans use PeriodSpanDto,
 * so their request and response bodies follow that type.
 */
using Application.DTOs;
using Application.Services;
using Core.Entities;
using Microsoft.AspNetCore.Mvc;

namespace Presentation.Controllers.Masters;

[Route("api/masters/areas")]
public class M_AreasController : MasterControllerBase<M_Area, MasterDto>
{
    public M_AreasController(IMasterService<M_Area, MasterDto> service) : base(service) { }
}

[Route("api/masters/service-types")]
public class M_ServiceTypesController : MasterControllerBase<M_ServiceType, MasterDto>
{
    public M_ServiceTypesController(IMasterService<M_ServiceType, MasterDto> service) : base(service) { }
}

[Route("api/masters/issue-types")]
public class M_IssueTypesController : MasterControllerBase<M_IssueType, MasterDto>
{
    public M_IssueTypesController(IMasterService<M_IssueType, MasterDto> service) : base(service) { }
}

[Route("api/masters/product-service-items")]
public class M_ProductServiceItemsController : MasterControllerBase<M_ProductServiceItem, MasterDto>
{
    public M_ProductServiceItemsController(IMasterService<M_ProductServiceItem, MasterDto> service) : base(service) { }
}

[Route("api/masters/contract-types")]
public class M_ContractTypesController : MasterControllerBase<M_ContractType, MasterDto>
{
    public M_ContractTypesController(IMasterService<M_ContractType, MasterDto> service) : base(service) { }
}

/// <summary>
/// A new master table follows the same pattern: a route attribute and the entity and DTO type
/// arguments, with an IMasterService for that exact type pair resolvable from dependency injection.
/// </summary>
[Route("api/masters/period-spans")]
public class M_PeriodSpansController : MasterControllerBase<M_PeriodSpan, PeriodSpanDto>
{
    public M_PeriodSpansController(IMasterService<M_PeriodSpan, PeriodSpanDto> service) : base(service) { }
}
