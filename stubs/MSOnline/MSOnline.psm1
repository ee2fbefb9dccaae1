# A plain local stand-in for the MSOnline module, which runs only on Windows and talks to Microsoft's
# cloud. It holds just the cmdlets that MSOLcsharp calls and answers them from the "msol" part of the
# tenant data file named by TENANT_DATA. Module autoloading finds it when PSModulePath holds stubs/.
# As with the real module, the connection lasts for the runspace that made it.

$script:Tenant = (Get-Content -Raw -LiteralPath $env:TENANT_DATA | ConvertFrom-Json).msol
$script:Connected = $false
$script:NotConnected = 'You must call the Connect-MsolService cmdlet before calling any other cmdlets.'

function Connect-MsolService {
    param([Parameter(Mandatory)][pscredential] $Credential)
    if ($Credential.UserName -eq $script:Tenant.user -and $Credential.GetNetworkCredential().Password -ceq $script:Tenant.password) {
        $script:Connected = $true
    }
    else {
        Write-Error 'Authentication Error: Bad username or password.'
    }
}

function Get-MsolAccountSku {
    if (-not $script:Connected) { Write-Error $script:NotConnected; return }
    $script:Tenant.skus
}

function Get-MsolUser {
    param([switch] $All)
    if (-not $script:Connected) { Write-Error $script:NotConnected; return }
    $script:Tenant.users
}
